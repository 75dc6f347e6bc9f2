/*
 * Maps a bound value to ZeroValue or NonZeroValue for one-way bindings: null, zero and text that
 * int.TryParse rejects all give ZeroValue.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Daltetia.Host.ViewModel
{
    public sealed class IntegerToValueConverter : IValueConverter
    {
        public object ZeroValue { get; set; }
        public object NonZeroValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return ZeroValue;
            }

            // Parses the value's ToString(), so 5 or "5" gives NonZeroValue, while 2.5 or "abc"
            // fails to parse and gives ZeroValue.
            return int.TryParse(value.ToString(), out var intValue)
                ? (intValue == 0 ? ZeroValue : NonZeroValue)
                : ZeroValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
