/*
 * Validates bandwidth text: a non-negative number with dot or comma decimals, optional spaces, and
 * an optional octave or Q unit, matched case-insensitively.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Daltetia.Host.Infrastructure.Properties;

namespace Daltetia.Host.Infrastructure.Validation
{
    public class BandwidthInputValidationRule : ValidationRule
    {
        /// <summary>
        /// Examples: "1,5 oct", ".5" and "2Q" pass; "1." and "-1" fail because a separator needs
        /// digits after it and no sign is allowed.
        /// </summary>
        private const string ValidationRegex =
            @"^(?:\d+[.,]\d+|[.,]?\d+)\s*(o|oct|octave|q|cue|queue)?$";

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var textboxInputRaw = (string) value;

            if (string.IsNullOrWhiteSpace(textboxInputRaw))
                return new ValidationResult(false, EndUserMessages.InputEmpty);

            var validationRegex = new Regex(ValidationRegex, RegexOptions.IgnoreCase);

            return validationRegex.IsMatch(textboxInputRaw)
                ? ValidationResult.ValidResult
                : new ValidationResult(false, EndUserMessages.InvalidInput);
        }
    }
}
