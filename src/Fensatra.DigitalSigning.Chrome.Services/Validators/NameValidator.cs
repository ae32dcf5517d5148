/*
 * Second-tier check that the certificate's common name reads as the user's given name followed by
 * the surname.
 */
using System;
using Fensatra.DigitalSigning.Chrome.Services.Interfaces;
using Fensatra.DigitalSigning.Chrome.Services.Models;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Services.Validators
{
    public class NameValidator : ICertValidator
    {
        public ValidatorTier ValidatorTier => ValidatorTier.Second;

        public ValidationResult IsValid(CertificateDetails certificate, UserInfo userinfo)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));
            if (userinfo == null) throw new ArgumentNullException(nameof(userinfo));

            var certificateName = certificate.Subject.CommonName;

            if (string.IsNullOrWhiteSpace(certificateName))
            {
                return ValidationResult.Invalid("No common name from certificate found.");
            }

            if (!MatchNames(certificateName, userinfo))
            {
                return ValidationResult.Invalid("Common name from certificate does not match user's name.");
            }

            return ValidationResult.Valid();
        }

        public bool MatchNames(string commonName, UserInfo userinfo)
        {
            if (string.IsNullOrWhiteSpace(commonName)) return false;
            // Collapses runs of spaces in the common name, so "A   B" becomes "A B". Tabs and
            // other whitespace are left as they are.
            var formattedCommonName = string.Join(" ", commonName.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries)).Trim();

            // The user side is not normalised. A given name with a trailing space produces two
            // spaces and never matches, and the order must be given name then surname, so "B A"
            // fails.
            var formattedUserInfoName = $"{userinfo.GivenName} {userinfo.Surname}";
            return formattedCommonName.Equals(formattedUserInfoName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
