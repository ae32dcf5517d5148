using System;

namespace Fensatra.DigitalSigning.Chrome.Services.Payloads
{
    /// <summary>
    /// Install and build details; no field is validated.
    /// </summary>
    public class VersionPayload
    {
        public string Version { get; set; }
        public DateTime InstalledDate { get; set; }
        public string LogsLocation { get; set; }
        public string CommitId { get; set; }
    }
}
