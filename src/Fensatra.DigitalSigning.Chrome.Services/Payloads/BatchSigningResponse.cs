/*
 * Holds the signed payloads returned for a batch signing request.
 */
using System.Collections.Generic;

namespace Fensatra.DigitalSigning.Chrome.Services.Payloads
{
    public class BatchSigningResponse
    {
        public List<SignedPayload> SignedPayloads { get; set; }
    }
}
