/*
 * Turns a GroupMixerSortOrder value into an icon kind name for one-way WPF bindings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Daltetia.Tune.Groups.Module.ViewModel;

namespace Daltetia.Tune.Groups.Module.Providers
{
    public class GroupMixerSortOrderConverter : IValueConverter
    {
        /// <summary>
        /// All converter instances share this table, and a sort order missing from it falls through
        /// to an empty string.
        /// </summary>
        private static Dictionary<GroupMixerSortOrder, string> _sortOrderToIconKind = new Dictionary<GroupMixerSortOrder, string>()
        {
            { GroupMixerSortOrder.none, "Sort" },
            { GroupMixerSortOrder.abcAsc, "SortAlphabeticalAscending" },
            { GroupMixerSortOrder.abcDsc, "SortAlphabeticalDescending" },
            { GroupMixerSortOrder.numAsc, "SortNumericAscending" },
            { GroupMixerSortOrder.numDsc, "SortNumericDescending" },
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, numAsc gives "SortNumericAscending", while null, values of other types
            // and unmapped enum values all return string.Empty.
            if (value is GroupMixerSortOrder sortOrder && _sortOrderToIconKind.TryGetValue(sortOrder, out var iconKind))
            {
                return iconKind;
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only source-to-target conversion is supported, so any attempt to convert back
            // throws.
            throw new NotSupportedException();
        }
    }
}
