/*
 * Describes the requesting user, whose fields the validators compare against each certificate, and
 * checks that the record is complete.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Fensatra.DigitalSigning.Chrome.Services.Payloads
{
    public class UserInfo
    {
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string Abn { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// An empty list makes BasicGatekeeperValidator fall back to the configured gatekeepers.
        /// </summary>
        public List<string> SupportedGatekeepers { get; set; } = new List<string>();

        public bool Valid()
        {
            if (string.IsNullOrWhiteSpace(GivenName)) return false;
            if (string.IsNullOrWhiteSpace(Surname)) return false;
            if (string.IsNullOrWhiteSpace(Abn)) return false;
            // Only the length is checked, so any 11 characters that are not all whitespace pass.
            if (Abn.Length != 11) return false;
            if (string.IsNullOrWhiteSpace(Email)) return false;

            EmailAddressAttribute emailAttribute = new EmailAddressAttribute();
            if (!emailAttribute.IsValid(Email)) return false;

            return true;
        }
    }
}
