/*
 * Computes the inverse transform result[n] = (1/N)·Σ y[m]·e^(+i2πmn/N) by direct O(N²) summation.
 */
using System;
namespace Daltetia.Math
{
	/// <summary>
	/// Compute the Inverse DFT of a complex float array
	/// </summary>
	public sealed class InverseDiscreteFourierTransform
	{
		public Complex[] Parse(Complex[] y)
		{
			var size = y.Length;
			if (size == 0)
				throw new ArgumentException("values expected");
			var result = new Complex[size];
			var negative = new Complex(0, -1);
			for (var n = 0; n < size; n++)
			{
				var value = new Complex();
				var k = (double)n / size;
				for (var m = 0; m < size; m++)
				{
					var t = Constants.twoπ * m * k;
					// negative*t equals −t·i, which Complex.Exp turns into e^(+i·t). For N 2,
					// inputs x0+x1 and x0−x1 give back x0 and x1.
					var j = negative * t;
					value += y[m] * Complex.Exp(j);
				}
				result[n] = value;
			}
			for (var i = 0; i < size; ++i)
				result[i] = result[i] / size;
			return result;
		}
	}
}
