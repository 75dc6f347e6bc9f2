/*
 * Converts an integer to true only when it is strictly positive, so 0 and negatives give false;
 * converting back maps true to 1 and false to 0, so an original value such as 5 comes back as 1.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Daltetia.UserModulePreset.Features.Module.Converters
{
    internal sealed class IsGreaterThanZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value == true ? 1 : 0;
        }
    }
}
