/*
 * Picks one of two configured objects for a binding: null, non-integer text and zero give
 * ZeroValue, any other integer gives NonZeroValue.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Daltetia.Host.ViewModel
{
    public sealed class IntegerToValueConverter : IValueConverter {
        public object ZeroValue { get; set; }
        public object NonZeroValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) {
                return ZeroValue;
            }
            // Parsing goes through ToString, so 5 and "5" give NonZeroValue while 2.5 fails and
            // gives ZeroValue.
            if (!int.TryParse(value.ToString(), out var i)) {
                return ZeroValue;
            }
            return (i == 0) ? ZeroValue : NonZeroValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
