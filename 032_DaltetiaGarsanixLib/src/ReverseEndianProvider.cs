/*
 * Reverses the byte order of 16- and 32-bit values, turning BinaryReader and BinaryWriter's
 * little-endian values into big-endian wire order; for example, 0x12345678 becomes 0x78563412.
 */
namespace Daltetia.GarsanixLib
{
    public sealed class ReverseEndianProvider
    {
        public uint Parse(uint uData) => (uData << 24)
            | ((uData & 65280) << 8)
            | ((uData & 16711680) >> 8)
            | (uData >> 24);


        /// <summary>
        /// Masking and casting to uint before each right shift keeps the sign bit from being copied
        /// down.
        /// </summary>
        public int Parse(int nData) => (nData << 24)
            | ((nData & 65280) << 8)
            | (int)(((uint)(nData & 16711680)) >> 8)
            | (int)(((uint)(nData & -16777216)) >> 24);


        public ushort Parse(ushort uData) => (ushort)(((uData & 255) << 8) | ((uData & 65280) >> 8));


        public short Parse(short nData) => (short)(((nData & 255) << 8) | ((nData & 65280) >> 8));
    }
}
