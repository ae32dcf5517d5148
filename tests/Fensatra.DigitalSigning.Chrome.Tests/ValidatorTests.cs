/*
 * Unit tests for CertificateDetails and each validator, run against certificates made in memory
 * without the store or the host. A shared authority and a signing certificate with a fixed ABN
 * serve most cases. The User helper builds matching user details, and its fields can be varied one
 * at a time.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Options;
using Fensatra.DigitalSigning.Chrome.Services.Configurations;
using Fensatra.DigitalSigning.Chrome.Services.Models;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;
using Fensatra.DigitalSigning.Chrome.Services.Validators;
using Xunit;

namespace Fensatra.DigitalSigning.Chrome.Tests
{
    public class ValidatorTests
    {
        private const string Abn = "12345678901";
        private static readonly X509Certificate2 Authority = TestCertificates.CreateAuthority("Fensatra Test Gatekeeper");
        /// <summary>
        /// Static, so it is built once for all tests in the class.
        /// </summary>
        private static readonly CertificateDetails Signing = new CertificateDetails(TestCertificates.CreateSigning(Authority, Abn));

        /// <summary>
        /// The email is uppercased against the certificate's lowercase, so email checks must ignore
        /// case to pass. Gatekeepers default to none.
        /// </summary>
        private static UserInfo User(string abn = Abn, string surname = "Citizen", params string[] gatekeepers) => new UserInfo
        {
            GivenName = "Jane",
            Surname = surname,
            Abn = abn,
            Email = "JANE@example.com",
            SupportedGatekeepers = new List<string>(gatekeepers)
        };

        [Fact]
        public void CertificateDetailsReadsTheNamesAndTheAbn()
        {
            var certificate = TestCertificates.CreateSigning(Authority, Abn);
            var details = new CertificateDetails(certificate);

            Assert.Equal(certificate.SerialNumber, details.Identifier.SerialNumber);
            Assert.Equal("Fensatra Test Gatekeeper", details.Issuer.Name);
            // The double space in the common name comes back unchanged.
            Assert.Equal(("Jane  Citizen", "jane@example.com", "Citizen Trading, Pty Ltd", "NSW", "AU"),
                (details.Subject.CommonName, details.Subject.Email, details.Subject.CompanyName, details.Subject.State, details.Subject.Country));
            Assert.Equal(Abn, details.Abn);
            Assert.Equal(certificate.NotAfter.ToUniversalTime(), details.ValidToUtc);
            Assert.Equal(X509KeyUsageFlags.DigitalSignature, details.KeyUsages);
        }

        [Fact]
        public void AbnValidatorAcceptsOnlyTheUsersAbn()
        {
            var validator = new AbnValidator();

            // Results convert to bool through ValidationResult's implicit operator.
            Assert.True(validator.IsValid(Signing, User()));
            // A mismatched ABN yields exactly one error with this text.
            Assert.Equal(new[] { "ABN from certificate does not match user's ABN." }, validator.IsValid(Signing, User(abn: "10987654321")).Errors);
            // A certificate without an ABN attribute fails against a user who has one.
            Assert.False(validator.IsValid(new CertificateDetails(TestCertificates.CreateSigning(Authority, null)), User()));
        }

        [Fact]
        public void EmailAndNameValidatorsMatchTheUser()
        {
            Assert.True(new EmailValidator().IsValid(Signing, User()));
            // Only the local part of the email differs, and the validator rejects it.
            Assert.False(new EmailValidator().IsValid(new CertificateDetails(TestCertificates.CreateSigning(Authority, Abn, email: "john@example.com")), User()));

            Assert.True(new NameValidator().IsValid(Signing, User()));
            // A different surname fails against the common name "Jane  Citizen".
            Assert.False(new NameValidator().IsValid(Signing, User(surname: "Smith")));
        }

        [Fact]
        public void DateAndSigningCertValidatorsRejectExpiredAndNonSigningCertificates()
        {
            Assert.True(new DateValidator().IsValid(Signing, User()));
            Assert.False(new DateValidator().IsValid(new CertificateDetails(TestCertificates.CreateSigning(Authority, Abn, expired: true)), User()));

            Assert.True(new SigningCertValidator().IsValid(Signing, User()));
            var encipherment = TestCertificates.CreateSigning(Authority, Abn, keyUsages: X509KeyUsageFlags.KeyEncipherment);
            // A certificate with key encipherment but no digital signature usage fails.
            Assert.False(new SigningCertValidator().IsValid(new CertificateDetails(encipherment), User()));
        }

        [Fact]
        public void GatekeeperValidatorTakesTheUsersGatekeepersOverTheConfiguredOnes()
        {
            // The configured name differs in case and has surrounding spaces, so a pass shows that
            // the match ignores both.
            var validator = new BasicGatekeeperValidator(Options.Create(new Settings { Gatekeepers = { " fensatra test gatekeeper " } }));

            // With no user gatekeepers, the configured list applies.
            Assert.True(validator.IsValid(Signing, User()));
            // A user list without the issuer fails even though the configured list has it, so the
            // user's list takes over.
            Assert.False(validator.IsValid(Signing, User(gatekeepers: "Another Gatekeeper")));
            Assert.True(validator.IsValid(Signing, User(gatekeepers: "Fensatra Test Gatekeeper")));
            // Empty configuration with no user gatekeepers accepts nothing.
            Assert.False(new BasicGatekeeperValidator(Options.Create(new Settings())).IsValid(Signing, User()));
        }
    }
}
