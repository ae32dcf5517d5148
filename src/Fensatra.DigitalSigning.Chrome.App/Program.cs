/*
 * Runs as a one-shot message host: it reads a single length-prefixed UTF-8 JSON request from
 * standard input, routes it by its Type to a handler, and writes one length-prefixed JSON response
 * to standard output before exiting. The static constructor sets up the shared logger, mediator,
 * configuration, product version and logging flags before Main runs. GetResponse picks the
 * handler. Signing and listing requests are validated first, then sent through the mediator, and
 * their results are serialized into the Data string. Errors found by Main and the handlers are
 * answered through ErrorResponse.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.App
{
    public class Program
    {
        private static readonly IMediator Mediator;
        private static readonly ILogger<Program> Logger;
        private static readonly string ProductVersion;
        private static readonly bool LogRequestPayload;
        private static readonly bool LogResponsePayload;
        private static readonly IConfiguration Configuration;

        /// <summary>
        /// Runs once before Main, so every static field is set by the time a request is read. Both
        /// payload logging flags stay false when their setting is missing or is not a valid
        /// boolean, because TryParse writes false when it fails.
        /// </summary>
        static Program()
        {
            var serviceProvider = ServiceProviderBuilder.BuildServiceProvider();

            Logger = serviceProvider.GetRequiredService<ILogger<Program>>();
            ProductVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
            Mediator = serviceProvider.GetRequiredService<IMediator>();
            Configuration = serviceProvider.GetRequiredService<IConfiguration>();
            bool.TryParse(Configuration["LogRequestPayload"], out LogRequestPayload);
            bool.TryParse(Configuration["LogResponsePayload"], out LogResponsePayload);

            // Replaces the global Json.NET defaults, so every later JsonConvert call in this
            // process writes enums as camelCase strings and accepts such strings when reading.
            JsonConvert.DefaultSettings = () =>
                new JsonSerializerSettings
                {
                    Converters =
                    {
                        new StringEnumConverter
                        {
                            NamingStrategy = new CamelCaseNamingStrategy()
                        }
                    }
                };

            Logger.LogInformation("Product Version: {productVersion}", ProductVersion);
        }

        public static async Task Main(string[] args)
        {
            using var stdin = Console.OpenStandardInput();
            using var stdout = Console.OpenStandardOutput();

            Logger.LogInformation("Reading stdin...");

            // The frame starts with a four-byte length that BitConverter reads in the machine's
            // byte order, while WriteResponse writes its own prefix least significant byte first.
            var lengthBytes = new byte[4];
            stdin.Read(lengthBytes, 0, lengthBytes.Length);
            var length = BitConverter.ToUInt32(lengthBytes, 0);
            Logger.LogInformation("Payload length (bytes): {length}", length);

            if (length == 0)
            {
                var emptyResponse = ErrorResponse("Payload length (bytes) was 0");
                WriteResponse(stdout, emptyResponse);
                return;
            }

            using var received = new MemoryStream();
            // Reads in chunks of at most 81920 bytes until the announced length is consumed. For a
            // length of 200000, the reads ask for 81920, 81920 and then 36160 bytes. The Math.Min
            // cap keeps the int cast in range.
            var chunk = new byte[81920];
            long remaining = length;
            while (remaining > 0)
            {
                var count = stdin.Read(chunk, 0, (int)Math.Min(chunk.Length, remaining));
                // A zero count means standard input has ended; the loop stops and whatever bytes
                // arrived are decoded.
                if (count == 0)
                {
                    break;
                }
                received.Write(chunk, 0, count);
                remaining -= count;
            }

            // GetBuffer can return an array longer than the data written, so only the first Length
            // bytes are decoded.
            var payload = Encoding.UTF8.GetString(received.GetBuffer(), 0, (int)received.Length);

            if (length == 0)
            {
                var emptyResponse = ErrorResponse("Payload length (string) was 0");
                WriteResponse(stdout, emptyResponse);
                return;
            }

            var request = JsonConvert.DeserializeObject<Message>(payload);
            // A request without a Type gets an error response instead of being routed.
            if (string.IsNullOrWhiteSpace(request.Type))
            {
                var emptyResponse = ErrorResponse("Type was not set");
                WriteResponse(stdout, emptyResponse);
                return;
            }

            Logger.LogInformation("Request type: {requestType}", request.Type);
            if (LogRequestPayload)
            {
                Logger.LogInformation("Request payload: {payload}", payload);
            }

            var response = await GetResponse(request);

            WriteResponse(stdout, response);
        }

        private static async Task<Response> GetResponse(Message request)
        {
            try
            {
                // Types are matched exactly and case-sensitively. An exception thrown by any arm
                // is logged by its message only and becomes a generic error response. This covers
                // mediator failures and an installed date that DateTime.Parse rejects. The
                // current-date arm formats UTC time with the RFC 1123 pattern.
                return request?.Type switch
                {
                    "ping" => new Response { Type = "success" },
                    "current-date" => new Response { Type = "success", Data = DateTime.UtcNow.ToString("R") },
                    "version" => HandleVersionRequest(),
                    "sign" => await HandleBatchSigningRequest(request),
                    "list" => await HandleListRequest(request),
                    _ => ErrorResponse("Unknown Command"),
                };
            }
            catch (Exception ex)
            {
                Logger.LogError("Unhandled exception: {exceptionMessage}", ex.Message);

                return ErrorResponse("Unhandled exception");
            }
        }

        private static Response HandleVersionRequest()
        {
            var data = new VersionPayload
            {
                Version = ProductVersion,
                LogsLocation = Configuration["Logging:logLocation"],
                InstalledDate = DateTime.Parse(Configuration["Installation:installedDate"]),
                CommitId = Configuration["Installation:commitId"]
            };
            // Data holds the payload as a JSON string, so it is encoded a second time when
            // WriteResponse serializes the whole Response, and the reader must parse Data
            // separately.
            return new Response { Type = "success", Data = JsonConvert.SerializeObject(data) };
        }

        private static async Task<Response> HandleBatchSigningRequest(Message request)
        {
            BatchSigningArgs args;
            try
            {
                // Malformed JSON and a payload that fails Valid() both give the same error
                // response, so the mediator only ever receives validated args.
                args = JsonConvert.DeserializeObject<BatchSigningArgs>(request.Data);
                if (args == null || !args.Valid())
                {
                    throw new ArgumentException("BatchSigningArgs invalid");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("BatchSigningArgs validation error: {exceptionMessage}", ex.Message);

                return ErrorResponse("BatchSigningArgs invalid");
            }

            // Exceptions from the mediator are not caught here; GetResponse converts them into an
            // error response.
            var response = await Mediator.Send(args);

            var responseData = JsonConvert.SerializeObject(response);
            return new Response { Type = "success", Data = responseData };
        }

        private static async Task<Response> HandleListRequest(Message request)
        {
            UserInfo userInfo;
            try
            {
                userInfo = JsonConvert.DeserializeObject<UserInfo>(request.Data);
                if (userInfo == null || !userInfo.Valid())
                {
                    throw new ArgumentException("UserInfo invalid");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("UserInfo validation error: {exceptionMessage}", ex.Message);

                return ErrorResponse("UserInfo invalid");
            }

            // Same validate-then-send flow as signing, but the validated user info is wrapped in a
            // ListCertificatesRequest before dispatch.
            var req = new ListCertificatesRequest { UserInfo = userInfo };
            var response = await Mediator.Send(req);

            var responseData = JsonConvert.SerializeObject(response);
            return new Response { Type = "success", Data = responseData };
        }

        /// <summary>
        /// Errors keep the same shape as successes: Type is "error" and Data holds the plain
        /// message.
        /// </summary>
        private static Response ErrorResponse(string message) => new Response { Type = "error", Data = message };


        private static void WriteResponse(Stream responseStream, Response response)
        {
            var payload = JsonConvert.SerializeObject(response);

            if (LogResponsePayload)
            {
                Logger.LogInformation("Response payload: {payload}", payload);
            }

            var payloadBytes = Encoding.UTF8.GetBytes(payload);
            // Writes the length as four bytes, least significant first; a 300-byte payload gets
            // the prefix 2C 01 00 00. The final Flush pushes the whole frame out before Main
            // returns.
            responseStream.WriteByte((byte)((payloadBytes.Length >> 0) & 0xFF));
            responseStream.WriteByte((byte)((payloadBytes.Length >> 8) & 0xFF));
            responseStream.WriteByte((byte)((payloadBytes.Length >> 16) & 0xFF));
            responseStream.WriteByte((byte)((payloadBytes.Length >> 24) & 0xFF));
            responseStream.Write(payloadBytes, 0, payloadBytes.Length);

            responseStream.Flush();
        }
    }

    /// <summary>
    /// On requests, Type is the command name and Data is a raw string that the sign and list
    /// handlers parse as JSON.
    /// </summary>
    public class Message
    {
        public string Type { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// Type is "success" or "error". Data is either a message, plain text or a JSON string,
    /// depending on the command.
    /// </summary>
    public class Response
    {
        public string Type { get; set; }
        public string Data { get; set; }
    }

}
