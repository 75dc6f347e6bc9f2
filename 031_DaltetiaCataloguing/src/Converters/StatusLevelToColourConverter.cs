/*
 * Maps a StatusLevel to a colour name string for WPF bindings, one-way only. Anything that is not
 * a StatusLevel, including null, falls through to Gray.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Daltetia.Cataloguing.ViewModel;

namespace Daltetia.Cataloguing.Converters
{
    internal sealed class StatusLevelToColourConverter : IValueConverter
    {
        #region Convert
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (value is StatusLevel level)
            {
                switch (level)
                {
                    case StatusLevel.Success:
                        return "Green";
                    case StatusLevel.Warning:
                        return "Orange";
                    case StatusLevel.Caution:
                        return "Yellow";
                    case StatusLevel.Error:
                        return "Red";
                    case StatusLevel.InProgress:
                        return "Blue";
                    // None and any undefined enum value, such as an integer cast outside the
                    // declared members, both yield Gray.
                    case StatusLevel.None:
                        return "Gray";
                    default:
                        return "Gray";
                }
            }

            return "Gray";
        }
        #endregion

        #region ConvertBack
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // A colour name cannot be turned back into a level, so two-way bindings are
            // unsupported.
            throw new NotSupportedException();
        }
        #endregion
    }
}
