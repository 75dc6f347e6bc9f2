/*
 * Converts between byte blobs and values: it packs a 32-bit number into four big-endian bytes and
 * turns a UTF-8 blob into a trimmed string.
 */
using System.Text;

namespace Daltetia.GarsanixLib
{
    public sealed class BlobProvder
    {
        public byte[] BlobFromInt32(uint num)
        {
            // Most significant byte first, so 0x01020304 becomes {0x01, 0x02, 0x03, 0x04}.
            var bytes = new byte[4];
            bytes[3] = (byte)num;
            bytes[2] = (byte)(num >> 8);
            bytes[1] = (byte)(num >> 16);
            bytes[0] = (byte)(num >> 24);
            return bytes;
        }

        public string BlobToString(byte[] aby)
        {
            Encoding utf8 = Encoding.UTF8;
            if (aby.Length == 0 ||
                aby[0] == 0)
            {
                return "";
            }
            else
            {
                // UTF-8 never yields more chars than bytes, so one slot per byte is enough; unused
                // slots stay '\0' and are stripped by the second Trim, along with any zero padding
                // in the blob.
                var chars = new char[aby.Length];
                utf8.GetChars(bytes: aby, byteIndex: 0, byteCount: aby.Length, chars, charIndex: 0);
                string str = new(chars);
                str = str.Trim();
                str = str.Trim(new char[] { '\0' });
                return str;
            }
        }
    }
}
