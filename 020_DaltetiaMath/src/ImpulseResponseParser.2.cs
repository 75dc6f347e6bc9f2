/*
 * Locates the peak of an impulse response and trims the response to a maximum length around that
 * peak.
 */
using System;
namespace Daltetia.Math
{
	internal sealed class ImpulseResponseParser
	{
		public uint FindCenter(double[] impulseResponse)
		{
			var size = impulseResponse.Length;
			double maxvale = 0;
			uint center = 0;
			for (uint i = 0; i < size; ++i)
			{
				double rc = System.Math.Abs(impulseResponse[i]);
				// The strict comparison keeps the first of several equal peaks; empty or all-zero
				// input returns 0.
				if (rc <= maxvale)
					continue;
				maxvale = rc;
				center = i;
			}
			return center;
		}
		public double[] Resize(double[] impulseResponse, uint maxLen, uint centre)
		{
			var originalSize = impulseResponse.Length;
			if (originalSize > maxLen)
			{
				double trim = originalSize - maxLen;
				// The start shifts in proportion to the peak's position. Example: length 100,
				// maxLen 60 and centre 50 give trim 40, so indices 20 to 79 are copied.
				var starting = (int) (centre/(double) originalSize*trim);
				var v = new double[maxLen];
				Array.Copy(impulseResponse, starting, v, 0, (int) maxLen);
				return v;
			}
			else
			{
				var v = new double[originalSize];
				Array.Copy(impulseResponse, v, originalSize);
				return impulseResponse;
			}
		}
	}
}
