/*
 * Maps a firmware status value to a visibility string for a WPF binding: text containing "success"
 * or "failed", in any letter case, gives "Visible", and anything else, including null, gives
 * "Collapsed".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Daltetia.Device.Features.Module.Converters
{
    internal sealed class FirmwareStatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string? firmwareStatus = value?.ToString();

            // Show the Copy Successful message only when the firmware status indicates a success or failure
            switch (firmwareStatus)
            {
                // The { } pattern rejects null before ToLower runs; for example, "Update FAILED"
                // lowers to "update failed" and matches the next case.
                case { } when firmwareStatus.ToLower().Contains("success"):
                case { } when firmwareStatus.ToLower().Contains("failed"):
                    return "Visible";
                default:
                    return "Collapsed";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way, so a two-way binding would throw here.
            throw new NotImplementedException();
        }
    }
}
