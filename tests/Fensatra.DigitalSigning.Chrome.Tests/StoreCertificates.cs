/*
 * Builds one authority and five signing certificates that share a random ABN except where a case
 * needs a different one. It exposes Valid, Expired and a matching UserInfo. Every added
 * certificate is kept in a list so that Dispose removes exactly those.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Tests
{
    // Puts the test certificates in the personal store that the program reads, and takes them out again.
    public class StoreCertificates : IDisposable
    {
        public const string Gatekeeper = "Fensatra Test Gatekeeper";
        private readonly List<X509Certificate2> _all = new List<X509Certificate2>();

        public StoreCertificates()
        {
            // NextInt64's upper bound is exclusive, so the ABN always has 11 digits, from
            // 10000000000 to 99999999998. A fresh value per run makes certificates left by another
            // run unlikely to match this user.
            var abn = Random.Shared.NextInt64(10_000_000_000, 99_999_999_999).ToString();
            var authority = TestCertificates.CreateAuthority(Gatekeeper);
            Valid = TestCertificates.CreateSigning(authority, abn);
            Expired = TestCertificates.CreateSigning(authority, abn, email: "someone@example.com", expired: true);
            // Besides Valid and Expired, the list holds one certificate with a fixed different
            // ABN, one usable only for key encipherment, and one issued by an authority that the
            // user's gatekeepers leave out.
            _all.AddRange(new[]
            {
                Valid,
                Expired,
                TestCertificates.CreateSigning(authority, "10000000000"),
                TestCertificates.CreateSigning(authority, abn, keyUsages: X509KeyUsageFlags.KeyEncipherment),
                TestCertificates.CreateSigning(TestCertificates.CreateAuthority("Unaccepted Gatekeeper"), abn)
            });
            // The user's email differs from the certificates' only in case, and the gatekeeper
            // list names just the fixture's authority.
            UserInfo = new UserInfo
            {
                GivenName = "Jane",
                Surname = "Citizen",
                Abn = abn,
                Email = "Jane@Example.com",
                SupportedGatekeepers = { Gatekeeper }
            };

            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            _all.ForEach(store.Add);
        }

        public X509Certificate2 Valid { get; }
        public X509Certificate2 Expired { get; }
        public UserInfo UserInfo { get; }

        public void Dispose()
        {
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            _all.ForEach(store.Remove);
        }
    }
}
