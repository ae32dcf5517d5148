/*
 * Pairs a certificate serial number with the messages from the validators that rejected it.
 */
using System.Collections.Generic;

namespace Fensatra.DigitalSigning.Chrome.Services.Payloads
{
    public class CertificateError
    {
        public string CertificateSerialNumber { get; set; }

        public IEnumerable<string> ValidationErrors { get; set; }
    }
}
