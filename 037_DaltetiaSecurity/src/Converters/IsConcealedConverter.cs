/*
 * Multi-binding converter that passes its values and parameter straight to the base class's
 * single-entity rule. That rule expects the hide level, OEM brand id, user level and user OEM id
 * in that order, and returns a boxed bool where true means concealed.
 */
using Daltetia.Configuration.Core;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Daltetia.Security.Converters
{

    public sealed class IsConcealedConverter : IsConcealedConverterBase, IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter


        #endregion

        #region Implementation of IValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return _convert(values, targetType, parameter, culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return _convertBack(value, targetTypes, parameter, culture);
        }

        #endregion
    }
}
