/*
 * Renders a byte array as a hex dump. Each line holds an eight-digit offset, the bytes in hex with
 * an extra gap after every eighth byte, and a text column. One char buffer is reused for every
 * line and appended to a StringBuilder. A null array returns a resource message. Output stops
 * early with a truncation message once maxLines is reached.
 */
using System;
using System.Text;
using Daltetia.PodConst.Properties;

namespace Daltetia.PodConst
{
    public sealed class HexDumpFormatter
    {
        public string Format(byte[] bytes, int bytesPerLine = 16, int maxLines = 8)
        {
            if (bytes == null)
            {
                return Resources.NullArrayResponse;
            }

            var length = bytes.Length;
            var characters = Resources.HexCharacters.ToCharArray();
            // The text column starts after 11 prefix columns, three per byte, one gap per further
            // eight bytes, and two spaces; for 16 bytes that is 11+48+1+2=62.
            var textStartPosition = 11 + (bytesPerLine * 3) + (bytesPerLine - 1) / 8 + 2;
            var lineLength = textStartPosition + bytesPerLine + Environment.NewLine.Length;
            // The buffer is prefilled with spaces so the separator columns stay blank on every
            // reuse.
            var line = (new string(' ', lineLength - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();
            var expectedLines = (length + bytesPerLine - 1) / bytesPerLine;
            var builder = new StringBuilder(expectedLines * lineLength);
            var lineCount = 0;
            for (var i = 0; i < length; i += bytesPerLine)
            {
                // The offset's nibbles are written most significant first, each mapped through the
                // character table.
                line[0] = characters[(i >> 28) & 0xF];
                line[1] = characters[(i >> 24) & 0xF];
                line[2] = characters[(i >> 20) & 0xF];
                line[3] = characters[(i >> 16) & 0xF];
                line[4] = characters[(i >> 12) & 0xF];
                line[5] = characters[(i >> 8) & 0xF];
                line[6] = characters[(i >> 4) & 0xF];
                line[7] = characters[(i >> 0) & 0xF];

                var j = 11;
                var k = textStartPosition;
                for (var n = 0; n < bytesPerLine; n++)
                {
                    if (n > 0 && (n & 7) == 0)
                    {
                        j++;
                    }
                    // Slots past the end are blanked because the buffer still holds the previous
                    // line's bytes.
                    if (i + n >= length)
                    {
                        line[j] = ' ';
                        line[j + 1] = ' ';
                        line[k] = ' ';
                    }
                    else
                    {
                        var b = bytes[i + n];
                        line[j] = characters[(b >> 4) & 0xF];
                        line[j + 1] = characters[(b >> 0) & 0xF];
                        // Bytes below 32 show as a middle dot; all others are cast straight to a
                        // char.
                        line[k] = (b >= 32) ? (char)b : '·';
                    }
                    j += 3;
                    k++;
                }
                builder.Append(line);
                lineCount++;
                // A maxLines of zero means no limit. The truncation message follows the
                // maxLines-th line only when bytes are left unshown.
                if (maxLines != 0 && lineCount >= maxLines && i + bytesPerLine < length)
                {
                    builder.Append(Resources.MaxLinesTruncatedMsg);
                    break;
                }
            }
            return builder.ToString();
        }
    }
}
