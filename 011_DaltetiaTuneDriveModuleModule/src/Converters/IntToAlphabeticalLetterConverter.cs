/*
 * Turns a zero-based int into a column-style letter label for WPF bindings, and any non-int value
 * yields null. For example, 0 gives "A" and 25 gives "Z".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Daltetia.TuneDriveModule.Module.Converters
    {
    [ValueConversion(typeof(bool), typeof(object))]
    public sealed class IntToAlphabeticalLetterConverter : IValueConverter
        {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
            const string alphanumerics = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            if (!(value is int index)) return null;   // Begin at 0, not 1.

            string identifier = string.Empty;
            // For 27, 27 / 26 - 1 = 0 gives "A" and 27 % 26 = 1 gives "B", so the result is "AB".
            if (index >= alphanumerics.Length) identifier += alphanumerics[index / alphanumerics.Length - 1];
            identifier += alphanumerics[index % alphanumerics.Length];

            return identifier;
            }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
            throw new NotImplementedException();
            }
        }
    }
