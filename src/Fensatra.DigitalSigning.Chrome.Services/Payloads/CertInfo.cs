/*
 * Describes a listed signing certificate, filled by CertificateService from CertificateDetails
 * with UTC validity dates and TokenType always Soft.
 */
using System;

namespace Fensatra.DigitalSigning.Chrome.Services.Payloads
{
    public class CertInfo
    {
        public CertIdentifier CertIdentifier { get; set; }
        public Subject Subject { get; set; }
        public Issuer Issuer { get; set; }
        public DateTime NotBefore { get; set; }
        public DateTime NotAfter { get; set; }
        public TokenKindEnum TokenType { get; set; }
    }
}
