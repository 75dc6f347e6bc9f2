/*
 * Gives a WPF binding a height: the margin in the converter parameter is subtracted from a
 * positive incoming double, and the result never drops below 160. Any value that is not a double,
 * or is zero or less, gives 300.
 */
using System.Globalization;
using System.Windows.Data;

namespace Daltetia.Device.Features.Module.Converters;

internal sealed class HeightMinusMarginConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double height && height > 0)
            {
                double margin = 0;

                // With a null or unparsable parameter the margin stays 0, so a height of 500
                // returns 500.
                if (parameter != null)
                {
                    string parameterString = parameter.ToString();
                    // The parse uses the invariant culture, so "12.5" reads the same under every
                    // UI culture; with "400" and a height of 500, Max(100, 160) returns 160.
                    if (double.TryParse(parameterString, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out double marginValue))
                    {
                        margin = marginValue;
                    }
                }

                // Ensure the height doesn't go below a minimum value (e.g., 160)
                return System.Math.Max(height - margin, 160d);
            }
            return 300d; // Default height if the parent height is invalid
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException("HeightPercentageConverter only supports one-way conversion.");
        }
    }
