/*
 * End-to-end tests that start the built host as a child process for each request. They check its
 * replies to ping, current-date, version, list and sign, its framing and command errors, and its
 * logging. The class fixture places the test certificates in the current user's personal store
 * once for the whole class and removes them afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;
using Xunit;

namespace Fensatra.DigitalSigning.Chrome.Tests
{
    public class ProgramTests : IClassFixture<StoreCertificates>
    {
        private readonly StoreCertificates _certificates;

        public ProgramTests(StoreCertificates certificates)
        {
            _certificates = certificates;
        }

        [Fact]
        public void PingAndCurrentDateAnswerSuccess()
        {
            Assert.Equal("success", ChromeHost.Send("ping").Type);

            // TZ is set before the send so the child inherits it, and cleared right after so later
            // launches use the default zone.
            Environment.SetEnvironmentVariable("TZ", "Australia/Sydney"); // the host runs in a zone away from UTC
            var currentDate = ChromeHost.Send("current-date");
            Environment.SetEnvironmentVariable("TZ", null);
            Assert.Equal("success", currentDate.Type);
            // Duration makes the one-minute window symmetric, so a reply slightly ahead of or
            // behind this clock passes.
            Assert.True((DateTime.Now - DateTime.Parse(currentDate.Data)).Duration() < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void VersionAnswersTheInstallationSettings()
        {
            // Expected values come from the config.ini beside the tests, with ini keys read as
            // Section:key.
            var config = new ConfigurationBuilder().AddIniFile(Path.Combine(AppContext.BaseDirectory, "config.ini")).Build();

            var response = ChromeHost.Send("version");

            Assert.Equal("success", response.Type);
            var version = JsonConvert.DeserializeObject<VersionPayload>(response.Data);
            Assert.False(string.IsNullOrWhiteSpace(version.Version));
            Assert.Equal(config["Logging:logLocation"], version.LogsLocation);
            Assert.Equal(DateTime.Parse(config["Installation:installedDate"]), version.InstalledDate);
            Assert.Equal(config["Installation:commitId"], version.CommitId);
        }

        /// <summary>
        /// Of the five fixture certificates, only Valid is listed and only Expired is reported with
        /// errors. The wrong-ABN, key-encipherment-only and other-issuer certificates appear in
        /// neither list, which both Assert.Single calls confirm. Valid passes even though the
        /// user's email differs from the certificate's in case.
        /// </summary>
        [Fact]
        public void ListSplitsTheUsersCertificatesByTier()
        {
            var response = ChromeHost.Send("list", _certificates.UserInfo);

            Assert.Equal("success", response.Type);
            var list = JsonConvert.DeserializeObject<ListCertificatesResponse>(response.Data);
            var certificate = Assert.Single(list.Certificates);
            Assert.Equal(_certificates.Valid.SerialNumber, certificate.CertIdentifier.SerialNumber);
            Assert.Equal(StoreCertificates.Gatekeeper, certificate.Issuer.Name);
            Assert.Equal("jane@example.com", certificate.Subject.Email);
            Assert.Equal("Citizen Trading, Pty Ltd", certificate.Subject.CompanyName);
            var error = Assert.Single(list.CertificateErrors);
            Assert.Equal(_certificates.Expired.SerialNumber, error.CertificateSerialNumber);
            // Expired fails on both date and email. Sorting makes the check independent of the
            // order in which errors are reported.
            Assert.Equal(new[] { "Certificate has expired.", "Email from certificate does not match user's email." }, error.ValidationErrors.OrderBy(x => x));

            // A three-digit ABN makes the host reject the user details outright.
            var shortAbn = new UserInfo { GivenName = "Jane", Surname = "Citizen", Abn = "123", Email = "jane@example.com" };
            Assert.Equal("UserInfo invalid", ChromeHost.Send("list", shortAbn).Data);
        }

        [Fact]
        public void SignAppendsAnEnvelopedSignatureThatVerifies()
        {
            var response = ChromeHost.Send("sign", SigningArgs(_certificates.Valid.SerialNumber, "/Document/Header"));

            Assert.Equal("success", response.Type);
            var signed = Assert.Single(JsonConvert.DeserializeObject<BatchSigningResponse>(response.Data).SignedPayloads);
            Assert.Equal("doc-1", signed.Identifier);
            // The document is loaded with whitespace preserved, as the signer did, because Header
            // holds a newline and indent.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(signed.SignedData64)));
            var signature = (XmlElement)document.SelectSingleNode("/Document/Header").LastChild;
            Assert.Equal("Signature", signature.LocalName);

            var signedXml = new SignedXml(document);
            signedXml.LoadXml(signature);
            Assert.Equal(SignedXml.XmlDsigRSASHA256Url, signedXml.SignatureMethod);
            // The true argument checks only the signature, skipping chain building for the
            // untrusted test authority.
            Assert.True(signedXml.CheckSignature(_certificates.Valid, true));

            // Changing Body must break verification, which shows that the reference covers content
            // outside the signature's parent.
            document.SelectSingleNode("/Document/Body").InnerText = "altered";
            Assert.False(signedXml.CheckSignature(_certificates.Valid, true));
        }

        /// <summary>
        /// An empty payload list fails request validation. An unknown serial, an expired
        /// certificate and an xPath that selects nothing all surface as the generic
        /// unhandled-exception reply.
        /// </summary>
        [Fact]
        public void SignErrorsAnswerTheProgramsErrors()
        {
            var noPayloads = SigningArgs(_certificates.Valid.SerialNumber, "/Document");
            noPayloads.Payloads.Clear();
            Assert.Equal("BatchSigningArgs invalid", ChromeHost.Send("sign", noPayloads).Data);

            Assert.Equal("Unhandled exception", ChromeHost.Send("sign", SigningArgs("0102030405", "/Document")).Data);
            Assert.Equal("Unhandled exception", ChromeHost.Send("sign", SigningArgs(_certificates.Expired.SerialNumber, "/Document")).Data);
            Assert.Equal("Unhandled exception", ChromeHost.Send("sign", SigningArgs(_certificates.Valid.SerialNumber, "/Nothing")).Data);
        }

        [Fact]
        public void FramingErrorsAnswerErrors()
        {
            // A zero-length frame, a frame with no type and an unknown type each get their own
            // error text.
            Assert.Equal("Payload length (bytes) was 0", ChromeHost.Send(Array.Empty<byte>()).Data);
            Assert.Equal("Type was not set", ChromeHost.Send(Encoding.UTF8.GetBytes("{\"data\":\"x\"}")).Data);
            var unknown = ChromeHost.Send("sing");
            Assert.Equal(("error", "Unknown Command"), (unknown.Type, unknown.Data));
        }

        /// <summary>
        /// Runs a copy of the host from a temp directory, so its edited appsettings.json and
        /// config.ini do not affect other tests. It turns on request and response payload logging
        /// and expects one log file in the configured location holding the request type and both
        /// payloads.
        /// </summary>
        [Fact]
        public void LogsGoToTheConfiguredFileWithThePayloads()
        {
            var appDirectory = Directory.CreateTempSubdirectory().FullName;
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory))
            {
                File.Copy(file, Path.Combine(appDirectory, Path.GetFileName(file)));
            }
            var logLocation = Path.Combine(appDirectory, "custom-logs");
            var appSettings = JObject.Parse(File.ReadAllText(Path.Combine(appDirectory, "appsettings.json")));
            // The chained assignment sets both flags to true.
            appSettings["LogRequestPayload"] = appSettings["LogResponsePayload"] = true;
            File.WriteAllText(Path.Combine(appDirectory, "appsettings.json"), appSettings.ToString());
            File.WriteAllText(Path.Combine(appDirectory, "config.ini"),
                $"[Installation]\ninstalledDate=2026-01-01\ncommitId=test\n[Logging]\nlogLocation={logLocation}\nlogRetainDays=2\nlogMinimumLevel=Information\n");

            ChromeHost.Send("ping", appDirectory: appDirectory);

            var log = File.ReadAllText(Assert.Single(Directory.GetFiles(logLocation, "log*.txt")));
            Assert.Contains("Request type: ping", log);
            Assert.Contains("Request payload: {\"Type\":\"ping\"", log);
            Assert.Contains("Response payload: {\"Type\":\"success\"", log);
            Directory.Delete(appDirectory, true);
        }

        /// <summary>
        /// Payloads uses a collection initializer, so it adds to the list that BatchSigningArgs
        /// already holds. The newline and indent inside Header make whitespace part of the signed
        /// content.
        /// </summary>
        private BatchSigningArgs SigningArgs(string serialNumber, string xPath) => new BatchSigningArgs
        {
            SerialNumber = serialNumber,
            UserInfo = _certificates.UserInfo,
            Payloads =
            {
                new BatchSigningArgs.PayloadArgs
                {
                    Identifier = "doc-1",
                    Payload = "<Document><Header>\n  <Id>1</Id>\n</Header><Body>lodgement</Body></Document>",
                    xPath = xPath
                }
            }
        };
    }
}
