using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Converts delays between milliseconds and time or distance text, using a speed of sound that
    /// rises with air temperature.
    /// </summary>
    public sealed class DelayTimeDisplayConverter
    {
        private const double MetersPerFoot = 0.3048;

        private const double SpeedOfSoundAtZeroCelsius = 331.5;

        private enum AcceptedDelayUnits
        {
            Milliseconds, Seconds, Feet, Inches, Millimeters, Centimeters, Meters
        }

        public double ConvertToMilliseconds(string value, string userSelectedDisplay, double ambientTemperatureCelsius = 20)
        {
            var parsed = GetValueAndUnits(value, userSelectedDisplay);

            double millisecondsValue = 0.0;

            switch (parsed.Item2)
            {
                case AcceptedDelayUnits.Milliseconds:
                    millisecondsValue = parsed.Item1;
                    break;
                case AcceptedDelayUnits.Seconds:
                    millisecondsValue = parsed.Item1 * 1000.0;
                    break;
                case AcceptedDelayUnits.Feet:
                    // Speed of sound in m/s is 331.5 plus 0.6 per degree Celsius, so at 20 °C it
                    // is 343.5, which is also millimetres per millisecond. Ten feet is 3048 mm,
                    // about 8.87 ms.
                    millisecondsValue = MetersPerFoot * (parsed.Item1 * 1000) / (SpeedOfSoundAtZeroCelsius + 0.6 * ambientTemperatureCelsius);
                    break;
                case AcceptedDelayUnits.Inches:
                    // Inches are divided by twelve to reuse the feet formula.
                    millisecondsValue = MetersPerFoot * ((parsed.Item1 / 12) * 1000) / (SpeedOfSoundAtZeroCelsius + 0.6 * ambientTemperatureCelsius);
                    break;
                case AcceptedDelayUnits.Millimeters:
                    // Millimetres divided by the speed in m/s give milliseconds directly; 343.5 mm
                    // at 20 °C is 1 ms.
                    millisecondsValue = parsed.Item1 / (SpeedOfSoundAtZeroCelsius + 0.6 * ambientTemperatureCelsius);
                    break;
                case AcceptedDelayUnits.Centimeters:
                    millisecondsValue = (parsed.Item1*10) / (SpeedOfSoundAtZeroCelsius + 0.6 * ambientTemperatureCelsius);
                    break;
                case AcceptedDelayUnits.Meters:
                    millisecondsValue = (parsed.Item1*1000) / (SpeedOfSoundAtZeroCelsius + 0.6 * ambientTemperatureCelsius);
                    break;
            }

            return millisecondsValue;
        }

        public string ConvertToUserSpecifiedUnits(double delayTime, string userSelectedDisplay, double ambientTemperatureCelsius = 20)
        {
            switch (userSelectedDisplay)
            {
                case "Metric":
                    // Milliseconds times speed gives millimetres; under 999 mm shows millimetres,
                    // otherwise metres with two decimals.
                    var converted = delayTime * (SpeedOfSoundAtZeroCelsius + 0.6 * ambientTemperatureCelsius);
                    return converted < 999.0 ? string.Format("{0:F} mm", converted) : string.Format("{0:F} m", converted / 1000);

                case "Imperial":
                    // Millimetres are divided by 0.3048 and by 1000 to give feet.
                    return string.Format("{0:F} ft", (delayTime * (SpeedOfSoundAtZeroCelsius + 0.6 * ambientTemperatureCelsius) / MetersPerFoot / 1000));

                case "Time":
                default:
                    return string.Format("{0:F} ms", delayTime);
            }
        }

        private Tuple<double, AcceptedDelayUnits> GetValueAndUnits(string value, string userSelectedDisplay)
        {
            // A leading number with dot or comma decimal, then optional spaces and free unit text.
            var valueRegex = new Regex(@"(\d+[.,]?\d*)\s*(.*)");
            var valueMatch = valueRegex.Match(value);

            var strValue = valueMatch.Groups[1].Value;
            double parsedValue;
            try
            {
                parsedValue = double.Parse(strValue.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            catch
            {
                parsedValue = Convert.ToDouble(strValue, CultureInfo.InvariantCulture);
            }
            var matchedUnits = valueMatch.Groups[2].Value;

            var parsedUnits = GetAcceptedUnits(matchedUnits, userSelectedDisplay);

            return new Tuple<double, AcceptedDelayUnits>(parsedValue, parsedUnits);
        }

        private AcceptedDelayUnits GetAcceptedUnits(string matchedUnits, string userSelectedDisplay)
        {
            // Typed unit text wins, matched case-insensitively; "m" means metres, while "mm",
            // "mil" and "mill" mean millimetres.
            switch (matchedUnits.ToLower())
            {
                case "mm":
                case "mil":
                case "mill":
                case "millimeters":
                    return AcceptedDelayUnits.Millimeters;

                case "c":
                case "cm":
                case "centi":
                case "centimeters":
                    return AcceptedDelayUnits.Centimeters;

                case "m":
                case "meters":
                case "mtr":
                    return AcceptedDelayUnits.Meters;

                case "f":
                case "ft":
                case "foot":
                case "feet":
                case "'":
                    return AcceptedDelayUnits.Feet;

                case "i":
                case "in":
                case "inches":
                case "\"":
                    return AcceptedDelayUnits.Inches;

                case "ms":
                case "milliseconds":
                    return AcceptedDelayUnits.Milliseconds;

                case "s":
                case "sec":
                case "seconds":
                    return AcceptedDelayUnits.Seconds;
            }

            // With no recognised unit the number is read in the selected display's base unit:
            // millimetres, feet or milliseconds.
            switch (userSelectedDisplay)
            {
                case "Metric":
                    return AcceptedDelayUnits.Millimeters;

                case "Imperial":
                    return AcceptedDelayUnits.Feet;

                default:
                case "Time":
                    return AcceptedDelayUnits.Milliseconds;
            }
        }
    }
}
