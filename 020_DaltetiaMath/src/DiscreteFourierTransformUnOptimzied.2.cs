using System;
namespace Daltetia.Math
{
	/// <summary>
	/// Compute the DFT using the formula, unoptimized forsenic analysis and verification purposes
	/// </summary>
	internal sealed class DiscreteFourierTransformUnOptimzied
	{
		public Complex[] Parse(double[] samples)
		{
			var size = samples.Length;
			if (size == 0)
				throw new ArgumentException("values expected");
			var result = new Complex[size];
			var negative = new Complex(0, -1);
			for (var n = 0; n < size; n++)
			{
				var value = new Complex();
				// k is the normalised frequency of bin n, so bin 3 of 12 gives 0.25.
				var k = (double)n / size;
				for (var m = 0; m < size; m++)
				{
					var t = Constants.twoπ * m * k;
					// negative*-t is the pure imaginary value i*t; Exp conjugates its result,
					// which turns it into e^(-i t).
					var j = negative * -t;
					value += samples[m] * Complex.Exp(j);
				}
				result[n] = value;
			}
			return result;		
		}	
	}
}
