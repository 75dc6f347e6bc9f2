using System;

namespace Daltetia.GarsanixLib
{
    /// <summary>
    /// Checksum system exception
    /// </summary>
    public sealed class CheckSumException : Exception
    {
        /// <summary>
        /// Gets or sets the expected checksum value
        /// </summary>
        public String ExpectedCheckSum { get; set; }

        /// <summary>
        /// Checksum をget またはset
        /// </summary>
        public String CheckSum { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message"></param>
        /// <param name="expectedCheckSum"></param>
        /// <param name="checkSum"></param>
        public CheckSumException(String message, byte expectedCheckSum, byte checkSum) : base(message)
        {
            // Stored as uppercase hex with no padding, e.g. 10 becomes "A" and 255 becomes "FF".
            ExpectedCheckSum = expectedCheckSum.ToString("X");
            CheckSum = checkSum.ToString("X");
        }

        /// <summary>
        /// デフォルトのコンストラクタ
        /// </summary>
        public CheckSumException()
        {
        }
    }
}
