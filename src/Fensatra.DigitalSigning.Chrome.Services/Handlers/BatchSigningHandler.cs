/*
 * Answers a batch signing request by looking up one certificate by serial number and user, signing
 * every payload with it through the signing service, and returning the signed payloads in request
 * order. It does its work synchronously and hands back an already completed task.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Fensatra.DigitalSigning.Chrome.Services.Interfaces;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Services.Handlers
{
    public class BatchSigningHandler : IRequestHandler<BatchSigningArgs, BatchSigningResponse>
    {
        private readonly ICertificateService _certificateService;
        private readonly ISigningService _signingService;

        public BatchSigningHandler(ICertificateService certificateService, ISigningService signingService)
        {
            _certificateService = certificateService ?? throw new ArgumentNullException(nameof(certificateService));
            _signingService = signingService ?? throw new ArgumentNullException(nameof(signingService));
        }

        public Task<BatchSigningResponse> Handle(BatchSigningArgs request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            // Disposed when Handle returns, so every signature must be produced before then.
            using var certificate = _certificateService.GetCertById(request.SerialNumber, request.UserInfo);
            // ToList forces the lazy Select to run now, because otherwise signing would happen
            // after the certificate is disposed. An exception from any payload aborts the whole
            // batch, and an empty payload list gives an empty result.
            var signedPayloads = request.Payloads.Select(payload => _signingService.Sign(payload, certificate)).ToList();

            return Task.FromResult(new BatchSigningResponse { SignedPayloads = signedPayloads });
        }
    }
}
