/*
 * Multi-binding converter that maps the base class's concealment result onto one of two
 * caller-supplied objects. A true bool parameter with user level 0 gives ConcealedValue directly.
 * Otherwise the base rule runs and its bool selects the value.
 */
using Daltetia.Configuration.Core;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Daltetia.Security.Converters
{
    public sealed class IsConcealedToValueConverter : IsConcealedConverterBase, IMultiValueConverter
    {
        /// <summary>
        /// Both values are set from outside; if one is left unset, that branch returns null.
        /// </summary>
        public object ConcealedValue { get; set; }

        public object NotConcealedValue { get; set; }

        #region Implementation of IMultiValueConverter


        #endregion

        #region Implementation of IValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A true bool parameter at user level 0 yields ConcealedValue without further checks.
            // values[2] is only considered when it is a boxed int.
            if ((parameter != null) && (parameter is bool skipSecurity) && (skipSecurity) && (values[2] is int userLevel) && (userLevel == 0))
                return ConcealedValue;


            // The base overload returns a boxed bool on every path that does not throw. It applies
            // the bool parameter again, after its own length, unset and override checks.
            var concealed = (bool)_convert(values, targetType, parameter, culture);
            if (concealed)
            {
                return ConcealedValue;
            }

            return NotConcealedValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return _convertBack(value, targetTypes, parameter, culture);
        }

        #endregion
    }
}
