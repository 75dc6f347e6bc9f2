/*
 * Turns a preset folder sort setting into an icon-kind name for a one-way WPF binding, looking
 * each sort value up in a fixed table of five entries.
 */
using System.Collections.Generic;
using System.Globalization;
using System;
using System.Windows.Data;

namespace Daltetia.ModulePreset.Infrastructure.Converters
{
    public sealed class DevicePresetFolderSortConverter : IValueConverter
    {
        /// <summary>
        /// Static, so every converter instance shares this table; it is only read.
        /// </summary>
        private static Dictionary<DevicePresetFolderSortTypeEnum, string> _sortOrderToIconKind = new Dictionary<DevicePresetFolderSortTypeEnum, string>
        {
            { DevicePresetFolderSortTypeEnum.Unsorted, "SortAlphabetical" },
            { DevicePresetFolderSortTypeEnum.NameAscending, "SortAlphabeticalAscending" },
            { DevicePresetFolderSortTypeEnum.NameDescending, "SortAlphabeticalDescending" },
            { DevicePresetFolderSortTypeEnum.SlotNumberAscending, "SortNumericAscending" },
            { DevicePresetFolderSortTypeEnum.SlotNumberDescending, "SortNumericDescending" },
        };

        public object Convert(object value,
        Type targetType,
        object parameter,
        CultureInfo culture)
        {
            // Null, non-sort values and sort values absent from the table all give an empty
            // string; for example, NameDescending gives "SortAlphabeticalDescending".
            return value is DevicePresetFolderSortTypeEnum sortOrder
                ? _sortOrderToIconKind.TryGetValue(sortOrder, out var iconKind)
                    ? iconKind
                    : string.Empty
                : string.Empty;
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // A two-way binding would throw here.
            throw new NotSupportedException();
        }
    }
}
