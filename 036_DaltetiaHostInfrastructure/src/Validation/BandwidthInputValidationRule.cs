/*
 * Checks that a bandwidth entry is a number with an optional octave or Q unit, ignoring case.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Daltetia.Host.Infrastructure.Validation {
    public class BandwidthInputValidationRule : ValidationRule {
        /// <summary>
        /// Accepts "1.5 oct", ".5", "3,2" and "2Q"; rejects "1." because a separator must have
        /// digits after it unless it leads.
        /// </summary>
        private const string ValidationRegex = @"^(?:\d+[.,]\d+|[.,]?\d+)\s*(o|oct|octave|q|cue|queue)?$";
        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            string input = (string)value;
            if(string.IsNullOrWhiteSpace(input)) {
                // Blank input fails with its own message, apart from malformed input.
                return new ValidationResult(false, Host.Infrastructure.Properties.EndUserMessages.InputEmpty);
            }
            Regex regex = new(ValidationRegex,RegexOptions.IgnoreCase);
            return regex.IsMatch(input) ? ValidationResult.ValidResult : new ValidationResult(false, Host.Infrastructure.Properties.EndUserMessages.InvalidInput);
        }
    }
}
