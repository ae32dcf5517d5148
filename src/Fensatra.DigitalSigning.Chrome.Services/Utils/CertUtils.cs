using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Fensatra.DigitalSigning.Chrome.Services.Utils
{
    public static class CertUtils
    {
        /// <summary>
        /// Maps a distinguished name to its components. For example, CN=Jane, O="Citizen Trading,
        /// Pty Ltd" gives CN→Jane and O→Citizen Trading, Pty Ltd. Surrounding quotes are removed,
        /// "" becomes ", and repeated keys such as OU=A, OU=B are joined as "A, B".
        /// </summary>
        public static Dictionary<string, string> GetNameComponentsMap(string name)
        {
            return Regex.Matches(name, "(?:\"[^\"]*\"|[^,\"])+") // the components, split on the commas outside quoted values
                .Select(x =>
                {
                    // Splitting only on the first '=' keeps values that contain '=' whole.
                    var pair = x.Value.Split(new[] {"="}, 2, StringSplitOptions.None);
                    return (key : pair[0].Trim(),  value :  Regex.Replace(pair[1].Trim(), "^\"(.*)\"$", "$1").Replace("\"\"", "\""));
                })
                .GroupBy(x => x.key, x => x.value)
                .ToDictionary(x => x.Key, x => string.Join(", ", x)); // get all values with the same key and merge them into a single string.
        }
    }
}
