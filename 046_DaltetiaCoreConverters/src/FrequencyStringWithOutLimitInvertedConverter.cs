using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Shows "Out" when the frequency is at or above the limit, otherwise the formatted frequency.
    /// </summary>
    public sealed class FrequencyStringWithOutLimitInvertedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var dblVal = (double) values[0];
                var limitVal = (double) values[1];

                if (dblVal >= limitVal)
                {
                    return "Out";
                }

                return FrequencyStringFormatter.Parse(dblVal, culture);
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            if (((string)value)?.ToLower() == "out")
            {
                // "Out" maps back to double.MaxValue, which always sits at or above any limit, so
                // it shows as "Out" again.
                return new object[] { double.MaxValue };
            }

            // Unparseable text yields an unset value in the single-element result.
            var dblVal = FrequencyStringParser.ToFrequency(value, culture);

            return new[]
                {
                    dblVal
                };
        }
    }
}
