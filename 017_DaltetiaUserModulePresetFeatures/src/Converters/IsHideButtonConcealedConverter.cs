/*
 * Multi-binding converter that decides whether the hide button is concealed. It first applies the
 * shared base conversion and returns true whenever that conversion returns true; only otherwise
 * does it apply the rule below. ConvertBack defers entirely to the base.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Daltetia.Security.Converters;

namespace Daltetia.UserModulePreset.Features.Module.Converters
{
    internal sealed class IsHideButtonConcealedConverter : IsConcealedConverterBase, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isLabelConcealed = (bool)_convert(values, targetType, parameter, culture);
            if (isLabelConcealed)
            {
                return true;
            }
            else
            {
                // The binding order matters: index 1 holds the value, 2 the user level and 3 the
                // default. For example, level 3 with the value equal to the default gives false,
                // while level 0 or a changed value gives true.
                int currentUserLevel = (int)values[2];
                string value = (string)values[1];
                string defaultValue = (string)values[3];
                return currentUserLevel == 0 || !value.Equals(defaultValue);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return _convertBack(value, targetTypes, parameter, culture);
        }
    }
}
