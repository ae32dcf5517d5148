/*
 * Creates self-signed RSA-2048 authorities and the signing certificates they issue, using SHA-256
 * with PKCS#1 padding throughout. CreateSigning builds a fixed subject with an optional ABN
 * attribute and a critical key usage extension. It returns a copy that carries the new private
 * key, so the host can sign with it.
 */
using System;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Fensatra.DigitalSigning.Chrome.Tests
{
    // Makes the Gatekeeper-like certificates that the tests need: a CA and ABN-DSC style signing certificates under it.
    internal static class TestCertificates
    {
        public static X509Certificate2 CreateAuthority(string organisation)
        {
            var request = new CertificateRequest($"CN={organisation} CA, O={organisation}", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Marks the certificate as a CA with no path length limit, with the extension
            // critical, so it can issue the signing certificates.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddYears(-5), DateTimeOffset.UtcNow.AddYears(5));
        }

        public static X509Certificate2 CreateSigning(
            X509Certificate2 authority,
            string abn,
            string email = "jane@example.com",
            X509KeyUsageFlags keyUsages = X509KeyUsageFlags.DigitalSignature,
            bool expired = false)
        {
            var name = new X500DistinguishedNameBuilder();
            name.AddCommonName("Jane  Citizen");
            name.AddEmailAddress(email);
            name.AddOrganizationName("Citizen Trading, Pty Ltd");
            name.AddStateOrProvinceName("NSW");
            name.AddCountryOrRegion("AU");
            // A null ABN leaves the attribute out, which gives a certificate without an ABN.
            if (abn != null)
            {
                name.Add("1.2.36.1.333.1", abn, UniversalTagNumber.PrintableString);
            }

            var key = RSA.Create(2048);
            var request = new CertificateRequest(name.Build(), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509KeyUsageExtension(keyUsages, true));

            // Validity runs from notAfter minus one year to notAfter. A normal certificate
            // therefore starts about now, and an expired one ended yesterday.
            var notAfter = expired ? DateTimeOffset.UtcNow.AddDays(-1) : DateTimeOffset.UtcNow.AddYears(1);
            var serialNumber = RandomNumberGenerator.GetBytes(8);
            // A leading 0x01 keeps the 8-byte serial positive and free of a leading zero byte.
            serialNumber[0] = 0x01;
            using var certificate = request.Create(authority, notAfter.AddYears(-1), notAfter, serialNumber);
            // Create returns a certificate without a private key. The copy pairs it with key, and
            // the keyless original is disposed.
            return certificate.CopyWithPrivateKey(key);
        }
    }
}
