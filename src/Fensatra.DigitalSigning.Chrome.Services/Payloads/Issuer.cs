/*
 * Holds the issuer name shown for a listed certificate.
 */
namespace Fensatra.DigitalSigning.Chrome.Services.Payloads
{
    public class Issuer
    {
        public string Name { get; set; }
    }
}
