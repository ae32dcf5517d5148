/*
 * Produces an enveloped XML signature. It parses the payload and computes an RSA-SHA256 signature
 * with a SHA-256 digest over the whole document, using the certificate's private key. It then
 * embeds the certificate and appends the Signature element under the node that the payload's xPath
 * selects. The signed document is returned as Base64 of its UTF-8 text, tagged with the payload's
 * identifier.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Fensatra.DigitalSigning.Chrome.Services.Interfaces;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Services.Services
{
    public class SigningService : ISigningService
    {
        public SignedPayload Sign(BatchSigningArgs.PayloadArgs payload, X509Certificate2 certificate)
        {
            if (payload == null) throw new ArgumentNullException(nameof(payload));
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));

            // Whitespace is kept so that the digested text matches what a verifier loading with
            // PreserveWhitespace will see.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(payload.Payload);

            var signatureParent = document.SelectSingleNode(payload.xPath)
                ?? throw new ArgumentException($"xPath {payload.xPath} selects no node", nameof(payload));

            using var privateKey = certificate.GetRSAPrivateKey();
            var signedXml = new SignedXml(document) { SigningKey = privateKey };
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;

            // The empty URI references the whole document. The enveloped transform leaves the
            // Signature element out of the digest, so appending that element after
            // ComputeSignature keeps the signature valid.
            var reference = new Reference(string.Empty) { DigestMethod = SignedXml.XmlDsigSHA256Url };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);

            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.ComputeSignature();

            // ImportNode brings the signature element into this document so that it can be
            // attached.
            signatureParent.AppendChild(document.ImportNode(signedXml.GetXml(), true));

            return new SignedPayload
            {
                Identifier = payload.Identifier,
                SignedData64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(document.OuterXml))
            };
        }
    }
}
