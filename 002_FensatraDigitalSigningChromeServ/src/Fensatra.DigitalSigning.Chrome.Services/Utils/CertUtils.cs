using System;
using System.Collections.Generic;
using System.Linq;

namespace Fensatra.DigitalSigning.Chrome.Services.Utils
{
    public static class CertUtils
    {
        public static Dictionary<string, string> GetNameComponentsMap(string name)
        {
            return name
                .Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries)
                .Select(x =>
                {
                    var pair = x.Split(new[] {"="}, StringSplitOptions.RemoveEmptyEntries);
                    return (key : pair[0].Trim(),  value :  pair[1].Trim());
                })
                .GroupBy(x => x.key, x => x.value)
                .ToDictionary(x => x.Key, x => string.Join(", ", x)); // get all values with the same key and merge them into a single string.
        }
    }
}
