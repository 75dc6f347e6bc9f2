/*
 * Compares two SecureString values character by character without creating managed strings. Each
 * value is copied into unmanaged BSTR memory, which is zeroed and freed afterwards.
 */
namespace Daltetia.Security
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    internal sealed class DefaultSecureStringEqualityComparerProvider : IEqualityComparer<SecureString>
    {
        public unsafe bool Equals(SecureString x, SecureString y)
        {
            if (x == null)
            {
                throw new ArgumentNullException("s1");
            }

            if (y == null)
            {
                throw new ArgumentNullException("s2");
            }

            // Strings of different lengths are unequal before any memory is decrypted, and equal
            // lengths let the loop below walk both buffers together.
            if (x.Length != y.Length)
            {
                return false;
            }

            IntPtr xptr = IntPtr.Zero;
            IntPtr yptr = IntPtr.Zero;

            // Marks a constrained execution region so that the finally block clearing the copies
            // is prepared to run.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                // convert secure string to string
                xptr = Marshal.SecureStringToBSTR(x);
                yptr = Marshal.SecureStringToBSTR(y);

                for (char* i = (char*)xptr.ToPointer(), j = (char*)yptr.ToPointer();
                    *i != 0 && *j != 0;
                    ++i, ++j)
                {
                    if (*i != *j)
                    {
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                // A pointer stays zero if its conversion threw, so only copies that were allocated
                // are zeroed and freed.
                if (xptr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(xptr);
                }

                if (yptr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(yptr);
                }
            }
        }

        /// <summary>
        /// Equal strings have equal lengths, so hashing by length keeps equal values in the same
        /// bucket; null hashes to 0.
        /// </summary>
        public int GetHashCode(SecureString obj) => obj == null ? 0 : obj.Length;
    }
}
