/*
 * Identifies a certificate; GetFormattedCert sets only SerialNumber and leaves both provider
 * fields null.
 */
namespace Fensatra.DigitalSigning.Chrome.Services.Payloads
{
    public class CertIdentifier
    {
        public string ProviderName { get; set; }
        public string ProviderId { get; set; }
        public string SerialNumber { get; set; }
    }
}
