using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Strips slope unit letters from typed text, choosing the character sets by culture name and
    /// using the first entry for any other culture.
    /// </summary>
    internal static class CurveSlopeUnitsFilter
    {
        private static readonly Dictionary<string, List<char[]>> _units;
        private static readonly KeyValuePair<string, List<char[]>> _default;

        public static string Parse(string value, CultureInfo culture)
        {
            if (!_units.TryGetValue(culture.Name, out var unitsToPurge)) unitsToPurge = _default.Value;
            string term = value.ToLower().Trim();
            // Trim removes any of the listed characters from both ends, not the exact words, so
            // "12 db/oct" becomes "12 " before the later parse.
            unitsToPurge.ForEach(toPurge => { term = term.Trim(toPurge); });

            return term;
        }

        static CurveSlopeUnitsFilter()
        {
            _units = new Dictionary<string, List<char[]>>
            {
                {
                    @"en-GB",
                    new List<char[]>
                    {
                        "db".ToCharArray(),
                        "db/oct".ToCharArray()
                    }
                },
                {
                    @"en-US",
                    new List<char[]>
                    {
                        "db".ToCharArray(),
                        "db/oct".ToCharArray()
                    }
                }
            };

            _default = _units.First();
        }
    }
}
