/*
 * Checks that a temperature entry is a possibly negative number with an optional Celsius,
 * Fahrenheit or Kelvin unit, ignoring case.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Daltetia.Host.Infrastructure.Validation {
    public class TemperatureInputValidationRule : ValidationRule {
        /// <summary>
        /// A leading digit is required, so "-12.5 °C", "300K" and "20." pass but ".5" fails, unlike
        /// the other numeric rules.
        /// </summary>
        private const string ValidationRegex = @"^(-?\d+[.,]?\d*)\s*(celsius|c|°c|f|fh|fahrenheit|°f|k|kelvin)?$";
        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            string input = (string)value;
            if(string.IsNullOrWhiteSpace(input)) {
                return new ValidationResult(false, "input string is empty");
            }
            Regex regex = new(ValidationRegex,RegexOptions.IgnoreCase);
            return regex.IsMatch(input) ? ValidationResult.ValidResult : new ValidationResult(false,"invalid input");
        }
    }
}
