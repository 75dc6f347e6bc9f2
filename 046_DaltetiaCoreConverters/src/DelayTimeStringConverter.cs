using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Formats a delay as a number with an "ms" suffix and reads it back with or without the
    /// suffix.
    /// </summary>
    public sealed class DelayTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var dblVal = (double)value;
                return string.Format("{0}ms", dblVal);
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value == null) return DependencyProperty.UnsetValue;
            var strValue = value as string;
            if (string.IsNullOrWhiteSpace(strValue)) return DependencyProperty.UnsetValue;
            // Every "m" and "s" is removed before parsing, so "12 ms" becomes "12".
            var toParse = strValue.ToLower().Replace("m", string.Empty).Replace("s", string.Empty).Trim();
            try
            {
                try
                { return System.Convert.ToDouble(toParse, CultureInfo.CurrentCulture); }
                catch
                { return System.Convert.ToDouble(toParse, CultureInfo.InvariantCulture); }
            }
            catch
            {
                // Text that parses in neither culture leaves the source value unchanged.
                return DependencyProperty.UnsetValue;
            }

        }
    }
}
