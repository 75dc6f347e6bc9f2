/*
 * Decodes a byte array of 4-byte big-endian IEEE single-precision floats into doubles, one for
 * each complete group of four bytes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;

namespace Daltetia.Tune.Charting.Providers
{
    /// <summary>
    /// Parse keeps no fields, so the single shared instance carries no state between calls.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IByteArrayToTapsProvider))]
    internal sealed class ByteArrayToTapsProvider : IByteArrayToTapsProvider
    {
        /// <summary>
        ///   Converts a sequence of big-endian float bytes to an array of doubles.
        /// </summary>
        /// <param name="tapByteArray">The taps byte array.</param>
        /// <returns></returns>
        public double[] Parse(byte[] tapByteArray)
        {
            const int SizeOfFloat = 4;

            // Integer division drops any trailing bytes, so 10 bytes yield 2 values and the last 2
            // bytes are ignored. A null array throws here.
            var noOfPoints = tapByteArray.Length / SizeOfFloat;
            var bytes      = tapByteArray.ToList();

            var table = new List<float>();

            for(int ptr = 0; ptr < noOfPoints; ptr++)
            {
                var array = bytes.GetRange(ptr * SizeOfFloat,SizeOfFloat).ToArray();
                // Reversing turns each big-endian group into the little-endian order that
                // BitConverter reads on little-endian hosts. For example, 3F 80 00 00 becomes 00
                // 00 80 3F and decodes to 1.0.
                Array.Reverse(array);

                var f = BitConverter.ToSingle(array, 0);
                
                table.Add(f);
            }

            // Widening each float to double keeps its value exactly.
            return table.Select(i => Convert.ToDouble(i, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
