/*
 * Pairs a payload identifier with its signed data string.
 */
namespace Fensatra.DigitalSigning.Chrome.Services.Payloads
{
    public class SignedPayload
    {
        public string Identifier { get; set; }
        public string SignedData64 { get; set; }
    }
}
