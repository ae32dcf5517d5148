/*
 * Signs a single batch payload with a given certificate and returns the signed form.
 */
using System.Security.Cryptography.X509Certificates;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Services.Interfaces
{
    public interface ISigningService
    {
        SignedPayload Sign(BatchSigningArgs.PayloadArgs payload, X509Certificate2 certificate);
    }
}
