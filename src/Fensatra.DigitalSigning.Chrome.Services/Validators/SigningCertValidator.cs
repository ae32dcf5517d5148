/*
 * First-tier check that the certificate's key usage includes digital signature.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Fensatra.DigitalSigning.Chrome.Services.Interfaces;
using Fensatra.DigitalSigning.Chrome.Services.Models;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Services.Validators
{
    public class SigningCertValidator : ICertValidator
    {
        public ValidatorTier ValidatorTier => ValidatorTier.First;

        public ValidationResult IsValid(CertificateDetails certificate, UserInfo userInfo)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));

            // Tests a single bit, so other usages may also be present. Without the
            // DigitalSignature bit the certificate is rejected; for example, KeyEncipherment alone
            // fails.
            if ((certificate.KeyUsages & X509KeyUsageFlags.DigitalSignature) == 0)
                return ValidationResult.Invalid("Certificate is not a signing certificate.");

            return ValidationResult.Valid();
        }
    }
}
