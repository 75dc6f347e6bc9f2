using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Daltetia.Configuration.Core;
using Daltetia.Security.Properties;

namespace Daltetia.Security.Converters
{
    /// <summary>
    /// Shared hide rules. Level 0 is open to everyone and level 1 is the OEM level. Missing or
    /// unset input is treated as concealed.
    /// </summary>
    public abstract class IsConcealedConverterBase
    {
        protected const int UserLevel = 0;
        protected const int OemLevel = 1;

        protected object _convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Fewer than two values cannot be judged, so the item is hidden.
                if (values.Length < 2)
                {
                    return true;
                }

                // Any binding that has not resolved yet hides the item, so nothing shows before
                // the data is known.
                if (values.Any(i => i == DependencyProperty.UnsetValue))
                {
                    return true;
                }
                // A true bool at index 4 returns true straight away, before the levels are read.
                var hasOverride = (values.Length > 4 && values[4] is bool isOverride) && isOverride;
                //we have an override to show
                if (hasOverride)
                {
                    return true;
                }

                var entityHideLevel = NotNullPositiveIntOrThrow(values[0],
                    Resources.ExpectingPositiveIntForHideExMsg);

                // A missing brand id becomes empty and is then hidden by the id check below.
                var peOemBrandId = values[1] as string ?? string.Empty;

                var currentSecurityPrincipleHideLevel = NotNullPositiveIntOrThrow(values[2],
                    Resources.ExpectingPositiveIntForUserLevelExMsg);

                var currentSecurityPrincipleOemId = values[3] as string ?? string.Empty;

                if ((parameter != null) && (parameter is bool concealedIfUserLevel))
                {
                    return _convert(entityHideLevel,
                        peOemBrandId,
                        currentSecurityPrincipleHideLevel,
                        currentSecurityPrincipleOemId, concealedIfUserLevel);
                }

                return _convert(entityHideLevel,
                    peOemBrandId,
                    currentSecurityPrincipleHideLevel,
                    currentSecurityPrincipleOemId, false);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Order matters: the update-page rule comes first, then the id check, so items with no ids
        /// stay hidden even at level 0.
        /// </summary>
        protected bool _convert(int entityHideLevel, string deviceOemId, int currentSecurityPrincipleHideLevel,
            string currentSecurityPrincipleOemId, bool concealedIfUserLevelOverride)
        {
            //this is for the administration update page and it returns concealed if we are at UserLevel
            if ((concealedIfUserLevelOverride) && (currentSecurityPrincipleHideLevel == UserLevel))
            {
                return true;
            }

            //if ids are not provided we just hide it as we can't determine who can see this
            if (string.IsNullOrWhiteSpace(deviceOemId) || string.IsNullOrWhiteSpace(currentSecurityPrincipleOemId))
            {
                return true;
            }

            //we are at the lowest level of security
            if (entityHideLevel == UserLevel)
            {
                return false;
            }

            //we are at OemLevel and we are the oem that made this so we return false
            if ((currentSecurityPrincipleHideLevel == OemLevel) && (deviceOemId.Equals(currentSecurityPrincipleOemId)))
            {
                return false;
            }

            //we are above OemLevel and we are the oem that made this so it is concealed only if its level is higher than ours
            if ((currentSecurityPrincipleHideLevel > OemLevel) && (deviceOemId.Equals(currentSecurityPrincipleOemId)))
            {
                return entityHideLevel > currentSecurityPrincipleHideLevel;
            }
            // Another brand's items above level 0 are always hidden.
            return true;
        }

        protected object[] _convertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Hands back the converter parameter as the single source value.
            return new[]
            {
                parameter
            };
        }

        protected string NotNullStringOrThrow(object testValue, string exceptionMessage)
        {
            if (testValue == null)
            {
                throw new ArgumentException(exceptionMessage);
            }

            if (!(testValue is string))
            {
                throw new ArgumentException(exceptionMessage);
            }

            return testValue.ToString();
        }

        /// <summary>
        /// Accepts only a boxed int that is 0 or more. A long, a string or a null throws.
        /// </summary>
        protected int NotNullPositiveIntOrThrow(object testValue, string exceptionMessage)
        {
            if ((testValue == null) || (testValue.GetType() != typeof(int)))
            {
                throw new ArgumentException(exceptionMessage);
            }

            var intTestValue = (int)testValue;
            if (intTestValue < 0)
            {
                throw new ArgumentException(exceptionMessage);
            }

            return intTestValue;
        }
    }
}
