/*
 * One-way multi-binding converter that returns TrueValue only when four conditions hold: the text
 * at index 0 is bound, the user level at index 1 is non-zero, the text equals the default at index
 * 2, and the optional flag at index 3 is not true. Every other case yields FalseValue, and
 * ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace Daltetia.UserModulePreset.Features.Module.Converters
{
    internal sealed class ToggleHidesButtonConverter : IMultiValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The fourth binding is optional; if it is missing, not a Boolean, or false, conceal
            // mode counts as off.
            bool isInConcealMode = values.Length > 3 && values[3] is Boolean && (Boolean)values[3];
            // Checking for UnsetValue first avoids the string cast below, which would throw on an
            // unset binding.
            bool truncateHideButton =
                values[0] == DependencyProperty.UnsetValue ||
                isInConcealMode;

            if (truncateHideButton)
            {
                return FalseValue;
            }
            else
            {
                int currentUserLevel = (int)values[1];
                string text = (string)values[0];
                string defaultText = (string)values[2];

                if (currentUserLevel == 0)
                {
                    return FalseValue;
                }
                // Compares string contents; for example, level 2 with text "x" and default "x"
                // gives TrueValue.
                if (text == defaultText)
                {
                    return TrueValue;
                }

                return FalseValue;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
