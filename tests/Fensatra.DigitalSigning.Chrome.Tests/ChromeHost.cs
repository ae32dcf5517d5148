/*
 * Sends the host a four-byte length followed by UTF-8 JSON, and reads a reply framed the same way.
 * The typed overload serialises the data into a JSON string nested in the message's Data. The byte
 * overload runs the host with dotnet from the app directory, writes one frame, and closes stdin to
 * end the input. It then decodes the single reply.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Fensatra.DigitalSigning.Chrome.App;

namespace Fensatra.DigitalSigning.Chrome.Tests
{
    // Does Chrome's part: starts the built host, hands it one framed message and reads the framed reply.
    internal static class ChromeHost
    {
        public static Response Send(string type, object data = null, string appDirectory = null)
        {
            var message = new Message { Type = type, Data = data == null ? null : JsonConvert.SerializeObject(data) };
            return Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)), appDirectory);
        }

        public static Response Send(byte[] payload, string appDirectory = null)
        {
            var directory = appDirectory ?? AppContext.BaseDirectory;
            var startInfo = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = directory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            startInfo.ArgumentList.Add(Path.Combine(directory, "Fensatra.DigitalSigning.Chrome.App.dll"));

            using var process = Process.Start(startInfo);
            var stdin = process.StandardInput.BaseStream;
            // BitConverter writes the length in the machine's byte order.
            stdin.Write(BitConverter.GetBytes((uint)payload.Length));
            stdin.Write(payload);
            stdin.Close();

            using var reply = new MemoryStream();
            // Stdout is drained before WaitForExit so that a full pipe cannot stall the host.
            process.StandardOutput.BaseStream.CopyTo(reply);
            process.WaitForExit();

            var bytes = reply.ToArray();
            // The reply's first four bytes give the JSON length. On a little-endian machine, a
            // 15-byte body arrives as 0F 00 00 00 followed by those 15 bytes.
            return JsonConvert.DeserializeObject<Response>(Encoding.UTF8.GetString(bytes, 4, BitConverter.ToInt32(bytes, 0)));
        }
    }
}
