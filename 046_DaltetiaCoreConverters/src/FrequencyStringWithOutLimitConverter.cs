using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Shows "Out" when the frequency is at or below the limit, otherwise the formatted frequency.
    /// </summary>
    public sealed class FrequencyStringWithOutLimitConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var dblVal = (double) values[0];
                var limitVal = (double) values[1];

                if (dblVal <= limitVal)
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
            if (((string) value)?.ToLower() == "out")
            {
                // "Out" maps back to double.MinValue, which always sits at or below any limit, so
                // it shows as "Out" again.
                return new object[] {double.MinValue};
            }

            // Unparseable text yields an unset value in the single-element result.
            var dblVal = FrequencyStringParser.ToFrequency(value, culture);
            
            return new object[]
                {
                    dblVal
                };
        }
    }
}
