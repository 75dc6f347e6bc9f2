using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Formats a release rate with an "X" suffix and reads it back with or without it.
    /// </summary>
    public sealed class ReleaseStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var dblVal = (double)value;

                return string.Format("{0}X", dblVal); //releaserate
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
            // Every "x" is removed, so "2X" and "2 x" both parse to 2.
            var toParse = strValue.ToLower().Replace("x", string.Empty).Trim();
            try
            {
                try
                { return System.Convert.ToDouble(toParse, CultureInfo.CurrentCulture); }
                catch
                { return System.Convert.ToDouble(toParse, CultureInfo.InvariantCulture); }
            }
            catch
            {
                // Unparseable text leaves the source unchanged.
                return DependencyProperty.UnsetValue;
            }
            
        }
    }
}
