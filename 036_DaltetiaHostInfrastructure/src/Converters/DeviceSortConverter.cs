/*
 * One-way WPF value converter that maps a drive-module sort-order enum value to an icon-kind name
 * string. For example, NameAscending becomes "SortAlphaUp" and IpDescending becomes
 * "SortNumericDown". The lookup goes through a static dictionary with seven entries. Anything else
 * yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace Daltetia.Host.Infrastructure.Converters
{
    public class DeviceSortConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // We're expecting a value of type PrepareDriveModuleSortTypeEnum.
            if (value is Session.CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum p) {
                // An enum value with no dictionary entry falls through to the empty result, just
                // like null or a value of another type.
                if (_sortOrderToIconKind.TryGetValue(p, out string result)) {
                    return result;
                }
            }

            // Returns an empty string rather than null, so the binding target always receives a
            // string.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion back is unsupported, so bindings using this converter must be one-way.
            throw new NotSupportedException();
        }

        //It stores an enum type -> string IconKind entries.
        private static Dictionary<Session.CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum, string> _sortOrderToIconKind =
            new Dictionary<Session.CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum, string>()
        {
            { Session.CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.Unsorted, "ArrowDownUp" },
            { Session.CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.NameAscending, "SortAlphaUp" },
            { Session.CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.NameDescending, "SortAlphaDown" },
            { Session.CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.IpAscending, "SortNumericUp" },
            { Session.CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.IpDescending, "SortNumericDown" },
            { Session.CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.RackAscending, "SortUp" },
            { Session.CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.RackDescending, "SortDown" }
        };
    }
}
