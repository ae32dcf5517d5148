/*
 * Options holding a list of gatekeeper names, empty until configuration fills it.
 */
using System.Collections.Generic;

namespace Fensatra.DigitalSigning.Chrome.Services.Configurations
{
    public class Settings
    {
        public List<string> Gatekeepers { get; set; } = new List<string>();
    }
}
