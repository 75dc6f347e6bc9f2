/*
 * Builds a gain vector of ones whose two ends are tapered by the rising half of a Hamming curve.
 * The left taper's length comes from the clamped centre and the right taper's from the rest of the
 * vector, each scaled by softness.
 */
using System;
using System.Linq;
namespace Daltetia.Math
{
	internal sealed class AsymmetricWindowFactory
	{
		private const double α = 0.54;
		private const double β = 0.45999999999999996;
		public double[] Create(int centre, double softness, int outputVectorSize)
		{
			if (centre < 0)
				centre = 0;
			if (centre >= outputVectorSize)
				centre = outputVectorSize - 1;
			var v = Enumerable.Repeat(1.0, outputVectorSize).ToArray();
			double s1 = softness;
			var winL = centre - 1;
			var winR = outputVectorSize - winL;
			// Example: centre 101, softness 0.02 and size 500 give N 2 and arg 1, so only v[0]
			// becomes 0.08. The right side gets arg 4 and N 8, which tapers v[496] to v[499].
			double N = winL*s1;
			var arg = (winL/2.0)*s1;
			for(int n=0; n<N; n++)
			{
				//left window slope
				if(n < arg)
					v[n] = Hamming(n, N);
			}
			arg = (winR/2.0)*s1;
			N = winR*s1;
			for (int n = 0; n < winR; n++)
			{
				//right window slope
				if(n < arg)
					v[outputVectorSize-n-1] = Hamming(n, N);
			}
			return v;
		}
		internal double Hamming(int n, double N)
		{
			var value = α - β*System.Math.Cos(n == 0 ? 0 : Constants.twoπ*n/(N-1));
			return value;
		}
	}
}
