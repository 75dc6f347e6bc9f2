/*
 * Computes an 8-bit additive checksum by summing bytes and keeping only the low eight bits, so
 * bytes 200 and 100 give 300 & 255 = 44.
 */
using System;

namespace Daltetia.Math
{
    /// <summary>
    /// Checksum calaculator as per the Daltetia documentation
    /// </summary>
    public sealed class CheckSumCalculator
    {
        public byte Parse(byte[] data, int start, int length)
        {
            byte bChk = 0;
            for (Int32 i = start; i < length; i++)
                bChk = (byte)((bChk + data[i]) & 255);
            return bChk;
        }
        public byte Parse(byte[] data)
        {
            // Covers the whole array from index 0.
            return Parse(data, 0, data.Length);
        }
    }
}
