/*
 * Converts a SecureString to a managed string by copying it into an unmanaged Unicode buffer,
 * reading that buffer and then zeroing and freeing it.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Security;

namespace Daltetia.Security
{
    [Export(typeof(ISecureStringToStringConverter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SecureStringToStringConverter : ISecureStringToStringConverter
    {
        public string Parse(SecureString value)
        {
            //https://stackoverflow.com/questions/18817657/marshal-securestringtoglobalallocunicode-insufficient-memory-to-continue-the-exec 
            var valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                // Runs even if reading the buffer fails, so the unmanaged plaintext copy is wiped
                // before the call ends.
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }
    }
}
