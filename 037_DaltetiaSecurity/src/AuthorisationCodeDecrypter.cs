/*
 * Decodes an authorisation code by shifting each ASCII letter back against a fixed key and against
 * the input length, then turning the bytes into a trimmed string.
 */
namespace Daltetia.Security
{
    using System.Text;

    internal sealed class AuthorisationCodeDecrypter
    {
        private const string StrKey = "PLACEHOLDER0";
        
        private const int StringLength = 12;
        
        public string Parse(string encryptedString)
        {
            // Upper-casing matches the 65-based letter shifts, and cutting to 12 characters keeps
            // each index inside the key.
            encryptedString = encryptedString.ToUpper();
            if (encryptedString.Length > StringLength)
            {
                encryptedString = encryptedString.Substring(0, StringLength);
            }

            byte[] enc = Encoding.ASCII.GetBytes(encryptedString);
            byte[] key = Encoding.ASCII.GetBytes(StrKey);

            for (int i = 0; i < enc.Length; i++)
            {
                // Example: an input byte of 67 with a key byte of 65 gives 67; subtracting the
                // length 12 gives 55, which is below 65, so adding 26 gives 81.
                enc[i] = (byte)((enc[i] - key[i]) + 65);

                if (enc[i] < 65)
                {
                    enc[i] = (byte)(enc[i] + 26);
                }

                enc[i] = (byte)(enc[i] - enc.Length);
                if (enc[i] < 65)
                {
                    enc[i] = (byte)(enc[i] + 26);
                }
            }

            return this.BlobToString(enc);
        }

        private string BlobToString(byte[] aby)
        {
            Encoding enc = Encoding.ASCII;
            if (aby.Length == 0 || aby[0] == 0)
            {
                return string.Empty;
            }
            else
            {
                char[] ach = new char[aby.Length];

                enc.GetChars(aby, 0, aby.Length, ach, 0);

                string str = new string(ach);
                str = str.Trim();
                str = str.Trim('\0');

                return str;
            }
        }
    }
}
