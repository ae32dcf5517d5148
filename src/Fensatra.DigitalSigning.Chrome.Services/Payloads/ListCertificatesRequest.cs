/*
 * MediatR request for the certificates the given user may sign with.
 */
using MediatR;

namespace Fensatra.DigitalSigning.Chrome.Services.Payloads
{
    public class ListCertificatesRequest : IRequest<ListCertificatesResponse>
    {
        public UserInfo UserInfo { get; set; }
    }
}
