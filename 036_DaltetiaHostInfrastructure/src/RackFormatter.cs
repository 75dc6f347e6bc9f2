namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Text forms of rack locations and positions. Devices store them as text ("3", "03", or "03"
    /// padded with '\0'), so they are compared in a normalised two-digit form.
    /// </summary>
    public static class RackFormatter
    {
        private const string DefaultPosition = "00";

        /// <summary>
        /// Trims blanks and '\0' padding; a whole number is written with at least two digits
        /// ("5" gives "05", "100" stays "100"). Other text is returned trimmed; null gives "".
        /// </summary>
        public static string NormalizeToTwoDigits(string value)
        {
            var trimmed = CleanEntityString(value);
            return int.TryParse(trimmed, out var number) ? number.ToString("D2") : trimmed;
        }

        /// <summary>
        /// Device text with its blanks and '\0' padding trimmed; null gives "".
        /// </summary>
        public static string CleanEntityString(string value)
        {
            return (value ?? string.Empty).Trim().Trim('\0').Trim();
        }

        /// <summary>
        /// A rack location is unset when it is blank or zero ("", "0", "00").
        /// </summary>
        public static bool IsDefaultRackLocation(string location)
        {
            return IsDefaultPosition(location);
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
