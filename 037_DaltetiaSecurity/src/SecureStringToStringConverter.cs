using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Security;

namespace Daltetia.Security
{
    /// <summary>
    /// Convertidor de <see cref="SecureString"/> a <see cref="string"/>. 
    /// </summary>
    [Export(typeof(ISecureStringToStringConverter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SecureStringToStringConverter : ISecureStringToStringConverter
    {
        /// <summary>
        /// Convierte de <see cref="SecureString"/> a <see cref="string"/>
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string Parse(SecureString value)
        {
            var strPtr = IntPtr.Zero;
            try
            {
                // Copies the value into unmanaged memory. A null value throws.
                strPtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(strPtr);
            }
            finally
            {
                // Runs even if reading fails, zeroing and freeing the unmanaged copy. The returned
                // managed string cannot be cleared this way.
                Marshal.ZeroFreeGlobalAllocUnicode(strPtr);
            }
        }
    }
}
