/*
 * Sums bytes into one byte, wrapping modulo 256, so 200 plus 100 gives 44.
 */
namespace Daltetia.Math
{
	public sealed class CheckSumCalculator
	{
		public byte Parse(byte[] data, int start, int length)
		{
			byte check = 0;
			// Indexes run from start to length minus one.
			for(var i = start; i < length; i++)
				check = (byte)((check + data[i]) & 0xFF);
			return check;
		}
		public byte Parse(byte[] data)
		{
			return Parse(data, 0, data.Length);
		}
	}
}
