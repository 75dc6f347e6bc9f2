/*
 * Exception that stores the expected and actual checksum bytes as uppercase hex text without
 * padding, so 10 becomes "A".
 */
using System;
namespace Daltetia.Math
{
	public sealed class CheckSumException : Exception
	{
		public string ExpectedCheckSum { get; set; }
		public string CheckSum { get; set; }
		public CheckSumException(string message, byte expectedCheckSum, byte checkSum) : base(message)
		{
			ExpectedCheckSum = expectedCheckSum.ToString("X");
			CheckSum = checkSum.ToString("X");
		}
		/// <summary>
		/// Both checksum properties stay null here.
		/// </summary>
		public CheckSumException()
		{
		}
	}
}
