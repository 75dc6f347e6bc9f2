using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Formats a slope in dB and reads back text with dB or dB/oct units.
    /// </summary>
    public sealed class SlopeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var dblVal = (double) value;

                return string.Format("{0}dB", dblVal); // 12dB
            }
            catch
            {
                // Falls back to a string source, parsed in the current culture; any other type
                // leaves the target unset.
                try
                {
                    if (double.TryParse((string) value, out var result))
                    {
                        return string.Format("{0}dB", result); // 12dB
                    }
                    else return DependencyProperty.UnsetValue;
                }
                catch
                {
                    return DependencyProperty.UnsetValue;
                }
            }   
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return DependencyProperty.UnsetValue;
            var strValue = value as string;
            if (string.IsNullOrWhiteSpace(strValue)) return DependencyProperty.UnsetValue;
            // Unit letters are stripped with the culture-specific sets before the number parse.
            var toParse = CurveSlopeUnitsFilter.Parse(strValue, culture);
            try
            {
                try
                { return System.Convert.ToDouble(toParse, CultureInfo.CurrentCulture); }
                catch
                { return System.Convert.ToDouble(toParse, CultureInfo.InvariantCulture); }
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
