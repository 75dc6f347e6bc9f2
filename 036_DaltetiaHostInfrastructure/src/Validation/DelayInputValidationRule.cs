/*
 * Checks that a delay entry is a number with an optional time or distance unit, ignoring case.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Daltetia.Host.Infrastructure.Validation {
    public class DelayInputValidationRule : ValidationRule {
        /// <summary>
        /// Accepts "10 ms", "3,5ft", ".2s", "12\"" and "4'"; rejects "1." and "10 hours", since
        /// unlisted units fail.
        /// </summary>
        private const string ValidationRegex = @"^(?:\d+[.,]\d+|[.,]?\d+)\s*(ms|milliseconds|s|sec|seconds|mm|mill|mil|millimeters|c|cm|centi|centimeters|m|meters|mtr|f|ft|foot|feet|'|i|in|inches|"")?$";
        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            string input = (string)value;
            if(string.IsNullOrWhiteSpace(input)) {
                // Blank input gets a message of its own, apart from malformed input.
                return new ValidationResult(false, "input string is empty");
            }
            Regex regex = new(ValidationRegex, RegexOptions.IgnoreCase);
            return regex.IsMatch(input) ? ValidationResult.ValidResult : new ValidationResult(false, "invalid input");
        }
    }
}
