namespace Daltetia.GarsanixLib
{
    /// <summary>
    /// Checksum オブジェクト
    /// </summary>
    public sealed class CheckSumCalculator
    {
        /// <summary>
        /// ADC checksum を計算する
        /// </summary>
        /// <param name="data">Source byte data</param>
        /// <param name="start">計算スタート位置</param>
        /// <param name="length">計算長さ</param>
        /// <returns>Checksum value</returns>
        public byte Parse(byte[] data, int start, int length)
        {
            // Additive 8-bit checksum: bytes are summed and wrap at 256, e.g. 0xF0 + 0x20 gives
            // 0x10.
            byte result = 0;

            //計算
            for (int i = start; i < length; i++)
            {
                // Length is used as the end index, not a count; with a nonzero start, bytes from
                // start up to index length minus one are summed.
                result = (byte)((result + data[i]) & 0xFF);
            }

            return result;
        }

        /// <summary>
        /// ADC checksum を計算する
        /// </summary>
        /// <param name="data">Source byte data</param>
        /// <returns>Checksum value</returns>
        public byte Parse(byte[] data)
        {
            // A null array throws here when Length is read; an empty array yields 0.
            return Parse(data, 0, data.Length);
        }
    }
}
