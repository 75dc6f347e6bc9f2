using System;
using System.Windows.Data;

namespace Daltetia.Host.Infrastructure.Converters
{
    /// <summary>
    /// RackConverter formats a rack position as a zero-padded number.
    /// </summary>
    public sealed class RackConverter : IValueConverter
    {
        /// <summary>
        /// Provide a maximum width of this converter in number of
        /// characters.
        /// Setting the Width property does NOT limit the value of the represented number. 
        /// In other words, setting Width = 1 while dealing with a two-digit integer
        /// represented by value will result in the value being unaffected.
        /// </summary>
        public int Width { get; set; } = 2;

        /// <summary>
        /// Converter for the Rack position. Can be an arbitrary
        /// number of characters.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With Width 2, 5 gives "05", 123 gives "123" and -5 gives "-05". Null or non-integer
            // input gives "00", whatever Width is.
            if (Int32.TryParse(value?.ToString(), out Int32 result))
                return result.ToString(string.Format("D{0}", Width));
            return "00";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same formatting as Convert, so the value written back is a padded string, not an
            // int.
            if (Int32.TryParse(value?.ToString(), out Int32 result))
                return result.ToString(string.Format("D{0}", Width));
            return "00";
        }
    }

}
