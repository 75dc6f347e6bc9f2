using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daltetia.Core.Converters
{
    /// <summary>
    /// Shows a driver impedance in ohms with an R suffix, or "Any" when the second bound value is
    /// true.
    /// </summary>
    public class DriverMinMaxImpedanceWithAnyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                double dblImpedance = (double)values[0];
                return ((bool)values[1]) ? "Any" : string.Format("{0}R", dblImpedance); //Ohms

            }
            catch (Exception)
            {
                // Wrong types or too few values leave the target unset instead of failing the
                // binding.
                return DependencyProperty.UnsetValue;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // "Any" in any case maps back to double.MaxValue.
            if (((string)value)?.ToLower() == "any")
            {
                return new object[] { double.MaxValue };
            }
            if (value == null) return new object[] { DependencyProperty.UnsetValue };

            string strValue = (string)value;
            if (string.IsNullOrWhiteSpace(strValue)) return new object[] { DependencyProperty.UnsetValue };
            // Every "r" is removed, so "8R" and "8 r" both parse to 8.
            string toParse = strValue.ToLower().Replace("r", string.Empty);
            double dblVal;
            try
            {
                try
                { dblVal = System.Convert.ToDouble(toParse, CultureInfo.CurrentCulture); }
                catch
                { dblVal = System.Convert.ToDouble(toParse, CultureInfo.InvariantCulture); }
            }
            catch (Exception e)
            {
                // Unlike the other converters here, unparseable text throws rather than returning
                // an unset value.
                throw new InvalidCastException("Unable to cast " + toParse + " to a double value.", e);
            }

            return new object[]
                {
                    dblVal
                };
        }
    }
}
