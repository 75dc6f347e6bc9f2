/*
 * Builds an n-point Kaiser window as I0(β·√(1−r²))/I0(β), where r runs from −1 to 1 across the
 * window.
 */
using System;
namespace Daltetia.Math
{
	public sealed class KaiserBesselWindowBuilder
	{
		private readonly ZerothOrderBessel _bessel;
		public double[] Create(int n, double beta)
		{
			if (n < 2)
				throw new ArgumentOutOfRangeException("n", "n >= 1 expected");
			double bx1 = _bessel.Calc(beta);
			var sample = new double[n];
			double nm = (n - 1) / 2.0d;
			for (int j = 0; j < n; j++)
				sample[j] = _bessel.Calc(beta * System.Math.Sqrt(1 - System.Math.Pow((j - nm) / nm, 2))) / bx1;
			return sample;
		}
		public KaiserBesselWindowBuilder()
		{
			_bessel = new ZerothOrderBessel();
		}
	}
}
