using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Reads frequency text as Hz, trying a plain number first and then kHz shorthand patterns.
    /// </summary>
    internal static class FrequencyStringParser
    {
        [DebuggerDisplay("{Comments}  {Parser.ToString()}")]
        private sealed class RegexItem
        {
            public string Comments { get; set; }

            public Regex Parser { get; set; }

            public Func<string, string> Cleaner { get; set; }

            public Func<string, double> Converter { get; set; }
        }

        private static readonly List<RegexItem> _regexes;

        public static object ToFrequency(object value, CultureInfo culture)
        {
            if (value == null) return DependencyProperty.UnsetValue;
            var strValue = value as string;
            if (string.IsNullOrWhiteSpace(strValue)) return DependencyProperty.UnsetValue;
            // Every "h" and "z" is removed, so "1khz" becomes "1k" and "440 Hz" becomes "440".
            var toParse = strValue.ToLower().Replace("h", string.Empty).Replace("z", string.Empty).Trim();
            try
            {
                try
                { return System.Convert.ToDouble(toParse, CultureInfo.CurrentCulture); }
                catch
                { return System.Convert.ToDouble(toParse, CultureInfo.InvariantCulture); }
            }
            catch
            {
                // Patterns are tried in list order and the first match wins; no match gives an
                // unset value.
                var parsers = _regexes.FirstOrDefault(x => x.Parser.IsMatch(toParse));
                return parsers?.Converter(parsers.Cleaner(toParse)) ?? DependencyProperty.UnsetValue;
            }
        }

        static FrequencyStringParser()
        {
            _regexes = new List<RegexItem>
            {
                new RegexItem()
                {
                    // Shorthand entries multiply by 1000, so "12k" is 12000, "1k2" is 1200 and
                    // ".3k" is 300.
                    Comments = "Whole numbers",
                    Parser = new Regex(@"^(\d+)$"),
                    Cleaner = p => p,
                    Converter = p => double.Parse(p)
                },
                new RegexItem()
                {
                    Comments = "Whole number suffixed with K[H|z]  e.g. 12K, 1Khz",
                    Parser = new Regex(@"^(\d+)[k]{1}$"),
                    Cleaner = p => p.Replace("k", ""),
                    Converter = p => double.Parse(p) * 1000
                },
                new RegexItem()
                {
                    Comments = "Infixed with K  e.g. 1k2",
                    Parser = new Regex(@"^(\d+)[k]\d*$"),
                    Cleaner = p => p.Replace("k", "."),
                    Converter = p => double.Parse(p, CultureInfo.InvariantCulture) * 1000
                },
                new RegexItem()
                {
                    Comments = "decimal number suffixed with K[H|z]  e.g. .3K, 1.89Kh",
                    Parser = new Regex(@"^(\d*)([.,][0-9]{1,3})([k]{1})$"),
                    Cleaner = p => p.Replace("k", string.Empty).Replace(',', '.'),
                    Converter = p => double.Parse(p, CultureInfo.InvariantCulture) * 1000
                }
            };
        }
    }
}
