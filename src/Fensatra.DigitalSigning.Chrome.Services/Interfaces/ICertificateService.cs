/*
 * Certificate lookups scoped to a user: one certificate by serial number, or all signing
 * certificates as a listing response.
 */
using System.Security.Cryptography.X509Certificates;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Services.Interfaces
{
    public interface ICertificateService
    {
        X509Certificate2 GetCertById(string serialNumber, UserInfo userInfo);

        ListCertificatesResponse GetAllSigningCertificates(UserInfo userInfo);
    }
}
