namespace Daltetia.Host.Infrastructure.Converters;

using System;
using System.Globalization;
using System.Windows.Data;

/// <summary>
/// Provides left pad zeroes in sidebar listing for consistant column width for DriveModules racked in leading positions.
/// </summary>
public sealed class RackConverter : IValueConverter
{
    /// <summary>
    /// Digits of zero padding; with Width 2, 5 becomes "05" and 123 stays "123".
    /// </summary>
    public int Width { get; set; } = 2;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any value whose text parses as an int is padded, including strings like "7".
        if (int.TryParse(value?.ToString(), out var intValue))
        {
            return intValue.ToString(string.Format("D{0}", this.Width));
        }

        // Unparsable or null input shows "00" whatever Width is set to.
        return "00";
    }

    /// <summary>
    /// Back-conversion returns the same padded string rather than an int.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (int.TryParse(value?.ToString(), out var intValue))
        {
            return intValue.ToString(string.Format("D{0}", this.Width));
        }

        return "00";
    }
}
