using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Daltetia.Tune.Charting.Converters
{
    /// <summary>
    ///    IMultiValue convert which returns half of the difference
    ///    between the 1st value and the 2nd value.
    /// </summary>
    public sealed class HalfValueConverter : IMultiValueConverter
    {
        /// <summary>
        ///   Converts values.
        /// </summary>
        /// <param name="values">The values produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        ///   A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object[]       values,
                              Type           targetType,
                              object         parameter,
                              CultureInfo    culture)
        {
            // Only the first two values are used; any extra ones are ignored.
            if(values == null || values.Length < 2)
            {
                throw new ArgumentException(Properties.Resources.HalfValueConverterExMsg,
                                            nameof(values));
            }

            // If either binding has no value yet, 0 is returned instead of letting the casts below
            // throw.
            if(values.Any(i => i == DependencyProperty.UnsetValue))
            {
                //Cause we have a connection loss from display
                return default(double);
            }

            // Conversion
            var heightParam = (double)values[0];
            // Both values must be boxed doubles; an int or a string makes the cast throw.
            var textSizeParam   = (double)values[1];

            // This gives the offset that centres text of that size in the height. Example: height
            // 30 and text 14 give 8. It goes negative when the text is taller.
            return (heightParam - textSizeParam) / 2;
        }

        /// <summary>
        ///   Converts back.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetTypes">The types to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        ///   An array of values that have been converted from the target value back to the source values.
        /// </returns>
        /// <exception cref="NotImplementedException"></exception>
        public object[] ConvertBack(Object       value,
                                     Type[]       targetTypes,
                                     Object       parameter,
                                     CultureInfo  culture)
        {
            throw new NotImplementedException();
        }
    }
}
