/*
 * Cleans a rack location string. Null, empty or blank-after-cleaning input gives empty, NUL
 * characters are removed and whitespace is trimmed, and integer text is rewritten, so " 007 "
 * becomes "7".
 */
namespace Daltetia.Cataloguing.ViewModel;

public static class RackLocationSanitizer
{
    public static string ToNormalizedRackLocation(this string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        var normalized = value.Replace("\0", "").Trim();
        
        if (string.IsNullOrEmpty(normalized))
            return string.Empty;

        if (int.TryParse(normalized, out int numeric))
            return numeric.ToString();

        return normalized;
    }
}
