/*
 * Tiers a certificate validator can report through ICertValidator: First or Second.
 */
namespace Fensatra.DigitalSigning.Chrome.Services.Models
{
    public enum ValidatorTier
    {
        First,
        Second
    }
}
