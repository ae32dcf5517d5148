/*
 * First-tier check that the certificate carries an ABN equal to the user's ABN.
 */
using System;
using Fensatra.DigitalSigning.Chrome.Services.Interfaces;
using Fensatra.DigitalSigning.Chrome.Services.Models;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Services.Validators
{
    public class AbnValidator : ICertValidator
    {
        public ValidatorTier ValidatorTier => ValidatorTier.First;

        public ValidationResult IsValid(CertificateDetails certificate, UserInfo userinfo)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));
            if (userinfo == null) throw new ArgumentNullException(nameof(userinfo));

            var certificateAbn = certificate.Abn;

            if (string.IsNullOrWhiteSpace(certificateAbn))
            {
                return ValidationResult.Invalid("No ABN from certificate found.");
            }

            // The != test is ordinal and case-sensitive and does no trimming, so a certificate ABN
            // with a trailing space fails against the same eleven digits without the space.
            if (certificateAbn != userinfo.Abn)
            {
                return ValidationResult.Invalid("ABN from certificate does not match user's ABN.");
            }

            return ValidationResult.Valid();
        }
    }
}
