using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Converts between typed bandwidth text and an octave value, accepting either octaves or Q and
    /// formatting back in whichever the user selected.
    /// </summary>
    public sealed class BandwidthDisplayConverter
    {
        private enum AcceptedBandwidthUnits
        {
            Q,
            Octave
        }

        public double ConvertToOctave(string value, string userSelectedDisplay)
        {
            // Text with no leading digits leaves the number group empty, so both parse attempts
            // throw and the exception reaches the caller.
            var parsed = GetValueAndUnits(value, userSelectedDisplay);

            double octValue = 0.0;

            // The result is always in octaves, so Q input goes through the conversion and octave
            // input passes through unchanged.
            switch (parsed.Item2)
            {
                case AcceptedBandwidthUnits.Octave:
                    octValue = parsed.Item1;
                    break;
                case AcceptedBandwidthUnits.Q:
                    octValue = ConvertFromQToOctave(parsed.Item1);
                    break;
            }

            return octValue;
        }

        public string ConvertToUserSpecifiedUnits(double bandwidth, string userSelectedDisplay)
        {
            // Check if user selected display is Octave
            switch (userSelectedDisplay)
            {
                // Values below one octave use fixed two decimals so 0.5 shows as "0.50 oct";
                // larger values drop trailing zeros, so 2 shows as "2 oct".
                case "Octave":
                    return bandwidth < 1
                        ? string.Format("{0:F} oct", bandwidth)
                        : string.Format("{0:#.###} oct", bandwidth);
                case "Q":
                    // Q is derived from octaves here, so a bandwidth of 1 octave shows as about
                    // 1.414 Q.
                    return string.Format("{0:0.###} Q", ConvertFromOctaveToQ(bandwidth));
            }

            // Default is Octave
            return bandwidth < 1
                ? string.Format("{0:F} oct", bandwidth)
                : string.Format("{0:#.###} oct", bandwidth);
        }

        private Tuple<double, AcceptedBandwidthUnits> GetValueAndUnits(string value, string userSelectedDisplay)
        {
            // Accepts a dot or comma as the decimal mark and treats everything after the number
            // and any spaces as the unit text.
            var valueRegex = new Regex(@"(\d+[.,]?\d*)\s*(.*)");
            var valueMatch = valueRegex.Match(value);

            var strValue = valueMatch.Groups[1].Value.Replace(',', '.');
            double parsedValue;
            try
            {
                // A comma mark is turned into a dot and parsed with the invariant culture, so
                // "1.5" and "1,5" give the same value whatever the local decimal mark is.
                parsedValue = Convert.ToDouble(strValue, CultureInfo.InvariantCulture);
            }
            catch
            {
                parsedValue = Convert.ToDouble(strValue, CultureInfo.InvariantCulture);
            }
            var matchedUnits = valueMatch.Groups[2].Value;

            var parsedUnits = GetAcceptedUnits(matchedUnits, userSelectedDisplay);

            return new Tuple<double, AcceptedBandwidthUnits>(parsedValue, parsedUnits);
        }

        private AcceptedBandwidthUnits GetAcceptedUnits(string matchedUnits, string userSelectedDisplay)
        {
            // A typed unit wins over the selected display; only unknown or empty unit text falls
            // back to the selection.
            switch (matchedUnits.ToLower())
            {
                case "o":
                case "octave":
                case "oct":
                    return AcceptedBandwidthUnits.Octave;
                case "q":
                case "cue":
                case "queue":
                    return AcceptedBandwidthUnits.Q;
            }

            switch (userSelectedDisplay)
            {
                case "Octave":
                    return AcceptedBandwidthUnits.Octave;
                case "Q":
                    return AcceptedBandwidthUnits.Q;
            }

            // default is Octave
            return AcceptedBandwidthUnits.Octave;
        }

        /// <summary>
        /// Clamping Q to a tiny positive value keeps 2 * q away from zero; a Q of about 1.414 gives
        /// roughly 1 octave.
        /// </summary>
        private double ConvertFromQToOctave(double qValue)
        {
            /* https://www.waves.com/plugins/q-clone
             * 
             * Equation 12 from the above article
             * B = 2log10(-1/(2Q)*(-1-(1+4Q^2)^(1/2)) / log10(2)
             */

            // No negative Q, and no very small numbers to prevent divide by zero
            var q = Math.Max(qValue, 0.00000000000000000001);

            var logArgument = -1 / (2 * q) * (-1 - Math.Sqrt(1 + 4 * q * q));
            var numerator = 2 * Math.Log10(logArgument);

            return numerator / Math.Log10(2);
        }

        /// <summary>
        /// At 0 octaves the denominator is zero, so the result is infinite rather than an error.
        /// </summary>
        private double ConvertFromOctaveToQ(double octaveValue)
        {
            // https://www.professionalaudiotutorials.com/tutorial/how-to-improve-your-eq-skills/

            return Math.Sqrt(Math.Pow(2, octaveValue)) / (Math.Pow(2, octaveValue) - 1);
        }
    }
}
