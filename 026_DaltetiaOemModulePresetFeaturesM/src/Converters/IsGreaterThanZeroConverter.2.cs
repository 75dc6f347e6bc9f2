/*
 * Two-way converter: an int above zero becomes true, and ConvertBack maps true to 1 and false to
 * 0. Values that are not ints fail the cast.
 */
using System;
using System.Windows.Data;

namespace Daltetia.OemModulePreset.Features.Module.Converters
{
    internal sealed class IsGreaterThanZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => (int)value > 0;

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => (bool)value ? 1 : 0;
    }
}
