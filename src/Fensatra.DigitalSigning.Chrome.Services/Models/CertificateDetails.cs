/*
 * Flattens an X.509 certificate into the fields that validators and listings read: serial number,
 * issuer organisation, subject name parts, ABN, UTC validity window and key usage flags. CertUtils
 * splits the subject and issuer strings into maps, and each field is looked up by its short
 * attribute key. A missing component therefore gives the map's default instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;
using Fensatra.DigitalSigning.Chrome.Services.Utils;

namespace Fensatra.DigitalSigning.Chrome.Services.Models
{
    public class CertificateDetails
    {
        // the australianBusinessNumber attribute of the subject, as X500DistinguishedName writes it
        private const string AbnKey = "OID.1.2.36.1.333.1";

        public CertificateDetails(X509Certificate2 certificate)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));

            var subject = CertUtils.GetNameComponentsMap(certificate.Subject);
            var issuer = CertUtils.GetNameComponentsMap(certificate.Issuer);

            Identifier = new CertIdentifier { SerialNumber = certificate.SerialNumber };
            // The issuer name is the issuer's O, not its CN, so an issuer of "CN=X CA, O=X" yields
            // "X".
            Issuer = new Issuer { Name = issuer.GetValueOrDefault("O") };
            Subject = new SubjectDetails
            {
                CommonName = subject.GetValueOrDefault("CN"),
                Email = subject.GetValueOrDefault("E"),
                CompanyName = subject.GetValueOrDefault("O"),
                State = subject.GetValueOrDefault("S"),
                Country = subject.GetValueOrDefault("C")
            };
            Abn = subject.GetValueOrDefault(AbnKey);
            // NotBefore and NotAfter are local times, so both are converted here for UTC
            // comparisons.
            ValidFromUtc = certificate.NotBefore.ToUniversalTime();
            ValidToUtc = certificate.NotAfter.ToUniversalTime();
            // Only the first key usage extension is read. A certificate with none gets None, which
            // means no usage flag is set.
            KeyUsages = certificate.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault()?.KeyUsages ?? X509KeyUsageFlags.None;
        }

        public CertIdentifier Identifier { get; }
        public Issuer Issuer { get; }
        public SubjectDetails Subject { get; }
        public string Abn { get; }
        public DateTime ValidFromUtc { get; }
        public DateTime ValidToUtc { get; }
        public X509KeyUsageFlags KeyUsages { get; }

        public class SubjectDetails
        {
            public string CommonName { get; set; }
            public string Email { get; set; }
            public string CompanyName { get; set; }
            public string State { get; set; }
            public string Country { get; set; }
        }
    }
}
