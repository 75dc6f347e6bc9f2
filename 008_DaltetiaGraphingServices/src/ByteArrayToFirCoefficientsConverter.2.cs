/*
 * Turns a byte buffer into FIR taps, reading each four-byte group as a single-precision float.
 * Each group is reversed before BitConverter reads it, so the bytes are taken in the opposite
 * order to the host's. Trailing bytes beyond a multiple of four are dropped, so a buffer of 1 to 3
 * bytes gives an empty array.
 */
using System;

namespace Daltetia.Graphing.Services
{
    public sealed class ByteArrayToFirCoefficientsConverter
    {
        public double[] Parse(byte[] buffer)
        {
            if (buffer == null) throw new ArgumentNullException();
            if (buffer.Length == 0) throw new ArgumentException();

            var length = buffer.Length/4;
            var coeffs = new double[length];

            for (var i = 0; i < length; i++)
            {
                var chunk = new byte[4];
                for (var j = 0; j < chunk.Length; j++)
                {
                    chunk[j] = buffer[(i * 4) + j];
                }

                Array.Reverse(chunk);
                var x = BitConverter.ToSingle(chunk, 0);
                coeffs[i] = x;
            }

            return coeffs;
        }
    }
}
