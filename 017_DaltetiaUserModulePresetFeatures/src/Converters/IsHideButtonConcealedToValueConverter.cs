/*
 * Makes the same decision as IsHideButtonConcealedConverter, but returns one of two configurable
 * objects instead of a boolean, so XAML can map the outcome straight to a target value. It reads
 * the same binding slots: index 1 the value, 2 the user level and 3 the default.
 */
using System;
using System.Windows.Data;
using System.Windows;
using Daltetia.Security;
using System.Windows.Controls;
using System.Globalization;
using Daltetia.Security.Converters;

namespace Daltetia.UserModulePreset.Features.Module.Converters
{
    internal sealed class IsHideButtonConcealedToValueConverter : IsConcealedConverterBase, IMultiValueConverter
    {
        /// <summary>
        /// Both are assigned in XAML; if one is left unset, null is returned for that outcome.
        /// </summary>
        public object ConcealedValue { get; set; }
        public object NotConcealedValue { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isLabelConcealed = (bool)_convert(values, targetType, parameter, culture);
            if (isLabelConcealed)
            {
                return ConcealedValue;
            }
            else
            {
                int currentUserLevel = (int)values[2];
                string value = (string)values[1];
                string defaultValue = (string)values[3];
                // For example, level 2 with the value unchanged from the default gives
                // NotConcealedValue; level 0 or an edited value gives ConcealedValue.
                return currentUserLevel == 0 || !value.Equals(defaultValue) ? ConcealedValue : NotConcealedValue;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return _convertBack(value, targetTypes, parameter, culture);
        }
    }
}
