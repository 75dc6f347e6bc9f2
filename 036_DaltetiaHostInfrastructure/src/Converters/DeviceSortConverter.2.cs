/*
 * WPF value converter that turns a drive module sort type into an icon kind name for binding.
 * Convert looks the value up in a static table, and any value that is not the sort enum, or has no
 * entry, gives an empty string. ConvertBack always throws, so bindings must be one-way.
 */
namespace Daltetia.Host.Infrastructure.Converters;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Daltetia.Session.CurrentSessionConfiguration;

/// <summary>
/// Converter used to retrieve the sorting icon from a DriveModule sorting enum.
/// </summary>
public class DeviceSortConverter : IValueConverter
{
    /// <summary>
    /// Shared by every instance of the converter. Asc entries map to Up icons and Desc entries to
    /// Down icons, so NumericDesc gives SortNumericDown; None gives ArrowDownUp.
    /// </summary>
    private static Dictionary<PrepareDriveModuleSortTypeEnum, string> _sortOrderToIconKind = new Dictionary<PrepareDriveModuleSortTypeEnum, string>
    {
        { PrepareDriveModuleSortTypeEnum.None,         "ArrowDownUp" },
        { PrepareDriveModuleSortTypeEnum.AlphaAsc,     "SortAlphaUp" },
        { PrepareDriveModuleSortTypeEnum.AlphaDesc,    "SortAlphaDown" },
        { PrepareDriveModuleSortTypeEnum.NumericAsc,   "SortNumericUp" },
        { PrepareDriveModuleSortTypeEnum.NumericDesc,  "SortNumericDown" },
        { PrepareDriveModuleSortTypeEnum.ChainAsc,     "SortUp" },
        { PrepareDriveModuleSortTypeEnum.ChainDesc,    "SortDown" },
    };

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null or differently typed value fails this test and falls through to the empty string.
        var convert = value is PrepareDriveModuleSortTypeEnum sortType;
        if (convert)
        {
            var sortValue    = (PrepareDriveModuleSortTypeEnum)value;
            var parseSuccess = _sortOrderToIconKind.TryGetValue(sortValue, out string result);
            if (parseSuccess)
            {
                return result;
            }
        }

        return string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
