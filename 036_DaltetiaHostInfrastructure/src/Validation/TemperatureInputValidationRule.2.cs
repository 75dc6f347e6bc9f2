/*
 * Validates temperature text: an optionally negative number, optional spaces and an optional
 * Celsius, Fahrenheit or Kelvin unit, case-insensitively.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Daltetia.Host.Infrastructure.Validation
{
    public class TemperatureInputValidationRule : ValidationRule
    {
        private const string ValidationRegex =
           @"^(-?\d+[.,]?\d*)\s*(celsius|c|°c|f|fh|fahrenheit|°f|k|kelvin)?$";

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var textboxInputRaw = (string) value;

            if (string.IsNullOrWhiteSpace(textboxInputRaw))
                return new ValidationResult(false, "input string is empty");

            var validationRegex = new Regex(ValidationRegex, RegexOptions.IgnoreCase);

            return validationRegex.IsMatch(textboxInputRaw)
                ? ValidationResult.ValidResult
                : new ValidationResult(false, "invalid input");
        }
    }
}
