/*
 * Second-tier check that the current UTC time lies within the certificate's validity window.
 */
using System;
using Fensatra.DigitalSigning.Chrome.Services.Interfaces;
using Fensatra.DigitalSigning.Chrome.Services.Models;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Services.Validators
{
    public class DateValidator : ICertValidator
    {
        public ValidatorTier ValidatorTier => ValidatorTier.Second;

        public ValidationResult IsValid(CertificateDetails certificate, UserInfo userInfo)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));

            var startDateUtc = certificate.ValidFromUtc;
            var endDateUtc = certificate.ValidToUtc;
            var today = DateTime.UtcNow;
            // Both bounds are inclusive. A certificate whose ValidFromUtc is one day ahead also
            // fails, and it still gets the "expired" message.
            if (!(today >= startDateUtc && today <= endDateUtc))
                return ValidationResult.Invalid("Certificate has expired.");

            return ValidationResult.Valid();
        }
    }
}
