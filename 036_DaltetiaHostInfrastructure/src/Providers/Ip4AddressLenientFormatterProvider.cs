/*
 * Formats a byte array as a dotted four-part address, padding short or missing input with zeros
 * and ignoring any bytes after the fourth.
 */
using System;
using System.ComponentModel.Composition;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class Ip4AddressLenientFormatterProvider
    {
        internal Byte[] PadToBlockSize(Byte[] input, int blockSize) {

            if (!(blockSize > 0))
                throw new ArgumentException("Block size must be a positive integer", "blockSize");

            var length = input != null ? input.Length : 0;

            // Rounds the length up to a whole number of blocks, and null or empty input still gets
            // one block. With block size 4, three bytes become four and six become eight.
            var paddedLength = length == 0 ? blockSize : (int)(System.Math.Ceiling((Double)length / blockSize) * blockSize);

            var paddedArray = new Byte[paddedLength];

            if (input != null && length > 0) {
                Array.Copy(input, paddedArray, System.Math.Min(length, paddedLength));
            }

            return paddedArray;
        }

        public String Format(Byte[] value) {

            var padded = this.PadToBlockSize(value, 4);

            // For example, { 192, 168, 1 } formats as 192.168.1.0.
            return String.Format("{0}.{1}.{2}.{3}", padded[0], padded[1], padded[2], padded[3]);
        }
    }
}
