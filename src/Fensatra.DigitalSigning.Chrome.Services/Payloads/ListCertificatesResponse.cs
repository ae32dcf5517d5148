/*
 * Separates certificates that pass every validator from certificates that pass the first tier but
 * fail the second tier.
 */
using System.Collections.Generic;

namespace Fensatra.DigitalSigning.Chrome.Services.Payloads
{
    public class ListCertificatesResponse
    {
        public IEnumerable<CertInfo> Certificates { get; set; }

        public IEnumerable<CertificateError> CertificateErrors { get; set; }
    }
}
