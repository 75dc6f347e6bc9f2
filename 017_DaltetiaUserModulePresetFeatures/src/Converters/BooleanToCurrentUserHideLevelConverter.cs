/*
 * Two-way converter between an integer hide level and a boolean: any non-zero level reads as true,
 * while writing back true stores the current user's hide level and false stores 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Daltetia.Security;

namespace Daltetia.UserModulePreset.Features.Module.Converters
{
    internal sealed class BooleanToCurrentUserHideLevelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value == true ? CurrentUserSecuityPrincipal.HideLevel : 0;
        }
    }
}
