using System;
using System.Globalization;
using System.Windows.Data;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Maps a checkbox state name to a nullable boolean for three-state binding; unknown or null
    /// input reads as unchecked.
    /// </summary>
    public sealed class CheckboxStateToNullableBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value?.ToString())
            {
                case "Checked":
                    return true;

                case "Unchecked":
                    return false;

                case "Indeterminate":
                    // Indeterminate is the only state that yields null.
                    return null;

                default:
                    return false;
            }
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
