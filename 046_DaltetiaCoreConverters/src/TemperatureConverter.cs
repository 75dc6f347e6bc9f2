using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Converts the ambient air temperature between degrees Celsius and the text shown for the
    /// user's display units: "Imperial" shows degrees Fahrenheit, "Time" and "Metric" show
    /// degrees Celsius. Typed text may name its own unit ("68f", "20 c", "20.00 °C"); without one
    /// the display units decide.
    /// </summary>
    public sealed class TemperatureConverter
    {
        public double ConvertToCelsius(string value, string userSelectedDisplay)
        {
            // A leading number with dot or comma decimal, then optional spaces and the unit text.
            var valueMatch = Regex.Match(value, @"(-?\d+[.,]?\d*)\s*(.*)");
            var strValue = valueMatch.Groups[1].Value;
            double parsedValue;
            try
            {
                parsedValue = Convert.ToDouble(strValue.Replace(',', '.'), CultureInfo.InvariantCulture);
            }
            catch
            {
                parsedValue = Convert.ToDouble(strValue, CultureInfo.InvariantCulture);
            }

            var units = valueMatch.Groups[2].Value.Trim().TrimStart('°').ToLowerInvariant();
            var isFahrenheit = units.StartsWith("f") || (units.Length == 0 && userSelectedDisplay == "Imperial");
            return isFahrenheit ? (parsedValue - 32) * 5 / 9 : parsedValue;
        }

        public string ConvertToUserSpecifiedUnits(double celsius, string userSelectedDisplay)
        {
            return userSelectedDisplay == "Imperial"
                ? string.Format("{0:F} °F", celsius * 9 / 5 + 32)
                : string.Format("{0:F} °C", celsius);
        }
    }
}
