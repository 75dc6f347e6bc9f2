/*
 * Multi-binding converter that answers whether any one of several hide levels conceals an entity
 * from the current user. The values hold the hide levels first, then the device OEM id, the user's
 * level and the user's OEM id as the last three items. Each hide level goes through the base
 * class's per-level rule, and the first concealed result ends the search. The converter parameter
 * is ignored.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Daltetia.Security.Properties;

namespace Daltetia.Security.Converters
{
    [Obsolete("Use implementations of IAggregateHideObservers and or IHideObserver instead")]
    public sealed class IsAnyConcealedConverter : IsConcealedConverterBase, IMultiValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Five values is the minimum: the three trailing identity values plus at least two
            // hide levels.
            if (values.Length < 5)
            {
                throw new ArgumentException(Resources.IsAnyConcealedExpectedParamsExMsg);
            }

            // Bindings not yet resolved, or no device OEM id yet, are treated as concealed.
            if (values.Any(value => value == DependencyProperty.UnsetValue) || values[values.Length - 3] == null)
            {
                return true;
            }

            var peDeviceOemId = NotNullStringOrThrow(values[values.Length - 3], 
                Resources.ExpectingNonNullStringDeviceOemIdExMsg);

            var currentSecurityPrincipleLevel = NotNullPositiveIntOrThrow(values[values.Length - 2],
                Resources.ExpectingPositiveIntForUserLevelExMsg);

            var currentSecurityPrincipleOemId = NotNullStringOrThrow(values[values.Length - 1],
                Resources.ExpectingNonNullStringCurrentUsersAccountIdExMsg);

            // Example: five values give hideLevelParamsLength 2, so values[0] and values[1] are
            // the hide levels.
            var hideLevelParamsLength = values.Length - 3;

            // Starts at -1 so the first pre-incremented index is 0, and ToList runs the projection
            // once, so each error message names the value's real position.
            var paramCount = -1;
            var hideLevels = values.Take(hideLevelParamsLength).Select(value =>
            {
                paramCount++;
                return NotNullPositiveIntOrThrow(value, string.Format("{0} [param index:{1}]", Resources.ExpectingPositiveIntForHideExMsg, paramCount));
            }).ToList();

            foreach (var hideLevel in hideLevels)
            {
                // Example: levels [0, 2], device and user OEM "A", user level 2. Level 0 is
                // visible, and level 2 is not above 2, so false is returned. With user OEM "B",
                // level 2 is concealed and true is returned.
                var isHidden = _convert(hideLevel, 
                    peDeviceOemId, 
                    currentSecurityPrincipleLevel, 
                    currentSecurityPrincipleOemId,
                    false);

                if (isHidden)
                {
                    return true;
                }
                
            }

            return false;
        }

        /// <summary>
        /// Returns the converter parameter wrapped in a one-element array, whatever value comes
        /// back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return _convertBack(value, targetTypes, parameter, culture);
        }

        #endregion
    }
}
