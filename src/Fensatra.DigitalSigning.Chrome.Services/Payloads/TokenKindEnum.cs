/*
 * Kinds of token, of which Soft is the only member.
 */
namespace Fensatra.DigitalSigning.Chrome.Services.Payloads
{
    public enum TokenKindEnum
    {
        Soft
    }
}
