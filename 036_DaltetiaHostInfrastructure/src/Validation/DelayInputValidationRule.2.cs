/*
 * Validates delay text: a non-negative number with dot or comma decimals, optional spaces and an
 * optional time or length unit, case-insensitively, with literal English error messages.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Daltetia.Host.Infrastructure.Validation
{
    public class DelayInputValidationRule : ValidationRule
    {
        /// <summary>
        /// Units include ' and " as foot and inch marks, so "3'" and "12 ms" pass while "-2 ms"
        /// fails.
        /// </summary>
        private const string ValidationRegex =
           @"^(?:\d+[.,]\d+|[.,]?\d+)\s*(ms|milliseconds|s|sec|seconds|mm|mill|mil|millimeters|c|cm|centi|centimeters|m|meters|mtr|f|ft|foot|feet|'|i|in|inches|"")?$";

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
