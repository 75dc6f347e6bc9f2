/*
 * Exception that carries an expected and an actual checksum as uppercase hex text without padding,
 * e.g. 10 becomes "A".
 */
using System;
namespace Daltetia.Math
{
    /// <summary>
    /// CheckSumException
    /// </summary>
    public sealed class CheckSumException : Exception
    {
        public string ExpectedCheckSum { get; set; }
        public string CheckSum { get; set; }
        public CheckSumException(string message, byte expectedCheckSum, byte checkSum)
            : base(message)
        {
            this.ExpectedCheckSum = expectedCheckSum.ToString("X");
            this.CheckSum = checkSum.ToString("X");
        }
        /// <summary>
        /// Leaves both checksum strings null.
        /// </summary>
        public CheckSumException()
        {
        }
    }
}
