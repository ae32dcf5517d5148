/*
 * Second-tier check that the email in the certificate subject matches the user's email.
 */
using System;
using Fensatra.DigitalSigning.Chrome.Services.Interfaces;
using Fensatra.DigitalSigning.Chrome.Services.Models;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Services.Validators
{
    public class EmailValidator : ICertValidator
    {
        public ValidatorTier ValidatorTier => ValidatorTier.Second;

        public ValidationResult IsValid(CertificateDetails certificate, UserInfo userinfo)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));
            if (userinfo == null) throw new ArgumentNullException(nameof(userinfo));

            var certificateEmail = certificate.Subject.Email;

            if (string.IsNullOrWhiteSpace(certificateEmail))
            {
                return ValidationResult.Invalid("No email from certificate found.");
            }

            if (!certificateEmail.Equals(userinfo.Email, StringComparison.OrdinalIgnoreCase))
            {
                return ValidationResult.Invalid("Email from certificate does not match user's email.");
            }

            return ValidationResult.Valid();
        }
    }
}
