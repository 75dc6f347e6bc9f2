/*
 * Builds a debug text message from the PC handle to uDOM_PCHandle as a Set of a Blob at mindex 64,
 * with Parameter set to the string length and Data to the string's ASCII bytes, one byte per
 * character.
 */
using System.Text;

namespace Daltetia.GarsanixLib
{
    public sealed class SpecialGarsanixMessageFactory
    {
        public sMsg MakeDebugMessage(string str)
        {
            Encoding ascii = System.Text.Encoding.ASCII;
            var msg = new sMsg(GarsanixConstants.uPCHandle,
                               GarsanixConstants.uDOM_PCHandle,
                               64, 0, 0,
                               eMethodCodes.Set, DataTypes.Blob,
                               (short)str.Length, str.Length)
            {
                Data = ascii.GetBytes(str)
            };
            return msg;
        }
    }
}
