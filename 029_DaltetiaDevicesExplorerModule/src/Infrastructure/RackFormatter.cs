namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Text forms of rack locations and positions. Devices store them as text ("3", "03", or "03"
    /// padded with '\0'), so they are compared in a normalised two-digit form.
    /// (Its callers in other parts name it in Daltetia.Host.Infrastructure; 036 has none, so this
    /// part carries the members it calls.)
    /// </summary>
    internal static class RackFormatter
    {
        private const string DefaultPosition = "00";

        /// <summary>
        /// Trims blanks and '\0' padding; a whole number is written with at least two digits
        /// ("5" gives "05", "100" stays "100"). Other text is returned trimmed; null gives "".
        /// </summary>
        public static string NormalizeToTwoDigits(string value)
        {
            var trimmed = (value ?? string.Empty).Trim().Trim('\0').Trim();
            return int.TryParse(trimmed, out var number) ? number.ToString("D2") : trimmed;
        }

        /// <summary>
        /// A position is unset when it is blank or zero ("", "0", "00").
        /// </summary>
        public static bool IsDefaultPosition(string position)
        {
            var normalized = NormalizeToTwoDigits(position);
            return normalized.Length == 0 || normalized == DefaultPosition;
        }
    }
}
