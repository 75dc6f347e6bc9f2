using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Daltetia.Host.Infrastructure.FirCurves
{
    [Export(typeof(StringToDoubleArrayProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class StringToDoubleArrayProvider
    {
        /// <summary>
        /// Accepts a comma or a period as the decimal mark plus an optional exponent, so "1,5e-3"
        /// matches as one number.
        /// </summary>
        private static readonly Regex NumberRegex = new Regex(@"[+-]?(\d+([.,]\d+)?|(?<!\d)[.,]\d+)([eE][+-]?\d+)?",
                                      RegexOptions.Compiled);
        public double[] Parse(string rawStringBlock)
        {
            // Null, empty or whitespace-only input gives an empty array, not an error.
            if (string.IsNullOrWhiteSpace(rawStringBlock))
            {
                return Array.Empty<double>();
            }

            var taps = new List<double>();

            // Find all numbers in the text, also takes math symbols.
            var ms = NumberRegex.Matches(rawStringBlock);

            foreach (Match m in ms)
            {
                // Convert the string to the correct type.
                // This doesn't use the current culture, because we need a period for the decimal point.
                string valueString = m.Value.Replace(',', '.');
                double value;
                // Invariant culture needs the period set just above; text that still fails to
                // parse is dropped without notice.
                if (double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    taps.Add(value);
                }
            }

            return taps.ToArray();
        }
    }
}
