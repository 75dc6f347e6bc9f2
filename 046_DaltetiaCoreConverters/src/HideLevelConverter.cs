using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Linq;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Chooses between two configured values by comparing a level against a threshold, or against
    /// zero when only one value is bound.
    /// </summary>
    public sealed class HideLevelConverter : IMultiValueConverter
    {
        public object MatchedValue { get; set; }
        public object UnmatchedValue { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 0)
                throw new InvalidOperationException("No values have been passed in to HideLevelConverter");

            if (values.Length < 2)
            {
                // A single value matches only when it is zero; one not yet available is unmatched.
                return (values[0] != DependencyProperty.UnsetValue && (int)values[0] == 0) ? MatchedValue : UnmatchedValue;
            }

            // Any value not yet available counts as unmatched rather than failing the int casts.
            if (values.Any(i => i == DependencyProperty.UnsetValue))
                return UnmatchedValue;

            // A level at or below the second value matches.
            return ((int)values[0] <= (int)values[1]) ? MatchedValue : UnmatchedValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new[] { parameter };
        }
    }
}
