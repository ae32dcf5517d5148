/*
 * Contract for a single certificate check: the tier it belongs to and its result for a certificate
 * and user.
 */
using Fensatra.DigitalSigning.Chrome.Services.Models;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Services.Interfaces
{
    public interface ICertValidator
    {
        ValidatorTier ValidatorTier { get; }

        ValidationResult IsValid(CertificateDetails certificate, UserInfo userInfo);
    }
}
