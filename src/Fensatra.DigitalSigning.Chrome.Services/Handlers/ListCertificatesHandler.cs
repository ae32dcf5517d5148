/*
 * Answers a certificate listing request by passing the request's user details to the certificate
 * service and returning the service's response unchanged, as an already completed task. A null
 * request throws before the service is called.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Fensatra.DigitalSigning.Chrome.Services.Interfaces;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Services.Handlers
{
    public class ListCertificatesHandler : IRequestHandler<ListCertificatesRequest, ListCertificatesResponse>
    {
        private readonly ICertificateService _certificateService;

        public ListCertificatesHandler(ICertificateService certificateService)
        {
            _certificateService = certificateService ?? throw new ArgumentNullException(nameof(certificateService));
        }

        public Task<ListCertificatesResponse> Handle(ListCertificatesRequest request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            return Task.FromResult(_certificateService.GetAllSigningCertificates(request.UserInfo));
        }
    }
}
