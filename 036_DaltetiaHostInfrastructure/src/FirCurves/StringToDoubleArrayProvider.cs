using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Daltetia.Host.Infrastructure.FirCurves;

/// <summary>
/// Responsible for taking in a block of raw string data, that's supposed to contain numeric values, and parse it to an array of double values.
/// </summary>
[Export(typeof(StringToDoubleArrayProvider))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class StringToDoubleArrayProvider
{
    /// <summary>
    /// Optional sign, digits with an optional fraction after '.' or ',' (or a bare fraction such as ".5"), and an optional exponent.
    /// "1,5e-3" is one token, 0.0015, and "1,5" reads as 1.5, not as 1 and 5.
    /// </summary>
    private static readonly Regex NumberRegex =
        new Regex(@"[+-]?(\d+([.,]\d+)?|(?<!\d)[.,]\d+)([eE][+-]?\d+)?", RegexOptions.Compiled);
    /// <summary>
    /// Takes in a block of raw text, data, parses it into individual strings representing a number and converted them to double values.
    /// </summary>
    /// <param name="rawStringBlock">A raw string data block, that's supposed to contain numbers, but might not be ... yet.</param>
    /// <returns>An array of doubles</returns>
    public double[] Parse(string rawStringBlock)
    {
        // This class is a technical wrapper around the Invariant Cultures.Numericstyles.Float parse functionality.
        // So no GUI and communication is needed because of Invariant Culture.

        if (string.IsNullOrWhiteSpace(rawStringBlock))
        {
            return Array.Empty<double>();
        }

        var result = new List<double>();

        MatchCollection matches = NumberRegex.Matches(rawStringBlock);

        foreach (Match m in matches)
        {
            // Turning a decimal comma into a dot lets the invariant culture parse it.
            string token = m.Value.Replace(',', '.');

            // Tokens that fail to parse are dropped, so the result can be shorter than the match
            // count.
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
            {
                result.Add(d);
            }
        }

        return result.ToArray();
    }
}
