/*
 * Turns a bool into the display text "Yes" or "No", and turns such text back into a bool.
 */
using System;
using System.Windows.Data;

namespace Daltetia.FullMode.Module.Converters
{
    /// <summary>
    /// Value converter for bool to Yes/No text display and back.
    /// </summary>
    public class BoolToYesNoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                return boolValue ? "Yes" : "No";
            }
            // Any value that is not a bool, including null, is shown as "No".
            return "No";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string stringValue)
            {
                // The comparison ignores case, so "yes" and "YES" give true. Any other string,
                // such as "No" or "y", gives false.
                return stringValue.Equals("Yes", StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }
    }
}
