/*
 * Converts an int to true when it is above zero, and a bool back to 1 or 0, for WPF bindings.
 */
using System;
using System.Windows.Data;

namespace Daltetia.OemModulePreset.Features.Module.Converters
{
    internal sealed class IsGreaterThanZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a boxed int throws InvalidCastException, so null or a long input
            // fails here.
            return (int)value > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((bool)value) ? 1 : 0;
        }
    }
}
