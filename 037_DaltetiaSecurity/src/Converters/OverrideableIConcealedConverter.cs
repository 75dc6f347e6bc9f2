/*
 * Multi-binding converter that puts an override flag, always the last value, in front of the base
 * concealment rule. Fewer than five values, or any unresolved binding, counts as concealed. A true
 * flag returns true at once. Otherwise only the first four values go to the base rule, so that
 * rule's own index-4 override check never applies.
 */
using Daltetia.Configuration.Core;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Daltetia.Security.Converters
{
    public sealed class OverrideableIConcealedConverter : IsConcealedConverterBase, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 5)
            {
                return true;
            }

            if (values.Any(i => i == DependencyProperty.UnsetValue))
            {
                return true;
            }

            // The last value must be a bool; anything else, including null, leads to the
            // ArgumentException below.
            var hasOverride = values[values.Length - 1] is bool isOverride;
            var overrideValue = false;
            if (hasOverride)
            {
                overrideValue = (bool)values[values.Length - 1];
            }
            else
            {
                throw new ArgumentException(@"Expecting the last item in values to be a bool where 
                true denotes the overrided property value", "parameter");
            }
            //we have an override to show
            if (overrideValue)
            {
                return true;
            }

            // Values between index 4 and the last index are ignored. The parameter is still passed
            // on, so a true bool parameter conceals the entity at user level 0.
            return _convert(new[]
            {
                values[0],
                values[1],
                values[2],
                values[3]
            }, targetType, parameter, culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return _convertBack(value, targetTypes, parameter, culture);
        }
    }
}
