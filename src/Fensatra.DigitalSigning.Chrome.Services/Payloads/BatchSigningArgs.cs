/*
 * Carries a batch signing request through MediatR: a certificate serial number, the payloads to
 * sign and the requesting user. Valid() accepts the batch only if the serial number is set, the
 * list has at least one payload, every payload passes its own check and UserInfo passes
 * UserInfo.Valid().
 */
using System.Collections.Generic;
using System.Linq;
using MediatR;

namespace Fensatra.DigitalSigning.Chrome.Services.Payloads
{
    public class BatchSigningArgs : IRequest<BatchSigningResponse>
    {
        public string SerialNumber { get; set; }
        public List<PayloadArgs> Payloads { get; set; } = new List<PayloadArgs>();

        public UserInfo UserInfo { get; set; }

        public bool Valid()
        {
            if (string.IsNullOrWhiteSpace(SerialNumber)) return false;

            if (Payloads == null) return false;
            if (!Payloads.Any()) return false;

            if (!Payloads.All(x => x.Valid())) return false;

            if (UserInfo == null) return false;
            if (!UserInfo.Valid()) return false;

            return true;
        }

        public class PayloadArgs
        {
            public string Identifier { get; set; }
            public string Payload { get; set; }
            public string xPath { get; set; }

            /// <summary>
            /// A payload needs a non-blank Identifier, Payload and xPath. One blank payload makes
            /// BatchSigningArgs.Valid() reject the whole batch.
            /// </summary>
            public bool Valid()
            {
                if (string.IsNullOrWhiteSpace(Identifier)) return false;
                if (string.IsNullOrWhiteSpace(Payload)) return false;
                if (string.IsNullOrWhiteSpace(xPath)) return false;

                return true;
            }
        }
    }
}
