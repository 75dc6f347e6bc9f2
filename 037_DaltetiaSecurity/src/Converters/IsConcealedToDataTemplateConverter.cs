/*
 * Multi-binding converter that picks between two data templates from the base class's concealment
 * rule. A true bool parameter with user level 0 selects ConcealedTemplate straight away. Otherwise
 * the base rule decides, and true chooses ConcealedTemplate.
 */
using Daltetia.Configuration.Core;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daltetia.Security.Converters
{
    public sealed class IsConcealedToDataTemplateConverter : IsConcealedConverterBase, IMultiValueConverter
    {
        
        /// <summary>
        /// Both template properties are set from outside; if one is left unset, that branch returns
        /// null.
        /// </summary>
        public DataTemplate ConcealedTemplate { get; set; }

        public DataTemplate NotConcealedTemplate { get; set; }

        #region Implementation of IMultiValueConverter


        #endregion

        #region Implementation of IValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With a true bool parameter, a user at level 0 (values[2]) always gets
            // ConcealedTemplate before any other check. values[2] counts here only when it is a
            // boxed int.
            if ((parameter != null) && (parameter is bool skipSecurity) && (skipSecurity) && (values[2] is int userLevel) && (userLevel == 0))
                return ConcealedTemplate;


            // The base overload returns a boxed bool on every path that does not throw, so this
            // cast holds. The parameter is passed on again, so the user-level check is repeated
            // there.
            var concealed = (bool)_convert(values, targetType, parameter, culture);
            if (concealed)
            {
                return ConcealedTemplate;
            }

            return NotConcealedTemplate;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return _convertBack(value, targetTypes, parameter, culture);
        }

        #endregion
    }
}
