using System;
using System.Globalization;
using System.Windows;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Shows frequencies below 1000 as Hz and higher ones as kHz with exactly two decimals.
    /// </summary>
    public static class FrequencyStringFormatter
    {
        public static object Parse(object value, CultureInfo culture)
        {
            try
            {
                var dblVal = (double)value;
                if (dblVal < 1000)
                    return string.Format("{0}Hz", dblVal);

                double valueInK = dblVal / 1000;

                // Rounding to two places before truncating keeps the whole and fractional parts
                // consistent: 1999.6 becomes "2.00kHz", not "1.00kHz".
                double integerPart = Math.Truncate(double.Parse(valueInK.ToString("0.00", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));

                var frac2Digits = GetFrac2Digits(valueInK);

                return string.Format("{0}.{1}kHz", integerPart, frac2Digits);
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }
        
        /// <summary>
        /// Returns the two digits after the point of the invariant two-decimal form, so 1.234 gives
        /// "23".
        /// </summary>
        public static string GetFrac2Digits(double d)
        {
            var s = d.ToString("0.00", CultureInfo.InvariantCulture);

            return s.Substring(s.IndexOf('.') + 1);
        }
    }
}
