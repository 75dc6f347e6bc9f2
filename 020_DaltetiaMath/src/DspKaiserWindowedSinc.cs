/*
 * Builds windowed-sinc filter kernels by multiplying a sinc centred on the kernel, sample by
 * sample, with a Kaiser-Bessel window cached per size and alpha. The normalized variant rescales
 * the result so its taps sum to one. Shared constants for 2π and π/2 are defined here as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Daltetia.Math
{
	public static class Constants
	{
		public const double twoπ = System.Math.PI*2.0;
		public const double halfπ = System.Math.PI/2.0;
	}
	public interface IDspWindowService
	{
		double[] Create(int size, float alpha, float x);
	}
	internal class KaiserWindowedSinc : IDspWindowService
	{
		private readonly Dictionary<string, double[]> _windows;
		internal double Sinc(double theta)
		{
			var v = System.Math.Sin(theta)/theta;
			// At theta 0 the division is 0/0, which gives NaN; that is replaced by the sinc limit
			// 1.
			return double.IsNaN(v) ? 1 : v;
		}
		public double[] Create(int size, float alpha, float x)
		{
			if (size < 2)
				throw new ArgumentOutOfRangeException("size", "Expecting >= 2");
			if (alpha <= 0)
				throw new ArgumentOutOfRangeException("alpha", "Non negative real number expected > 0");
			var window = Fetch(size, alpha);
			var results = new double[size];
			for (int n = 0; n < size; n++)
			{
				// Offsets are symmetric about the middle, e.g. size 12 gives −5.5 to 5.5.
				double center = n - (size - 1.0)/2.0;
				results[n] = Sinc(Constants.twoπ*x*center)*(window[n]);
			}
			return results;
		}
		private double[] Fetch(int size, float alpha)
		{
			// The cached array is shared across calls and only read here, so each call writes into
			// a fresh results array.
			var cacheKey = string.Format("{0}_{1}", size, alpha);
			if (_windows.TryGetValue(cacheKey, out double[] entry))
				return entry;
			var winBuilder = new KaiserBesselWindowBuilder();
			entry = winBuilder.Create(size, alpha);
			_windows.Add(cacheKey, entry);
			return entry;
		}
		public KaiserWindowedSinc()
		{
			_windows = new Dictionary<string, double[]>();
		}
	}
	internal class NormalizedKaiserWindowedSinc : IDspWindowService
	{
		private readonly KaiserWindowedSinc _kaiserWindow;
		public double[] Create(int size, float alpha, float x)
		{
			var sample = _kaiserWindow.Create(size, alpha, x);
			// Dividing by the sum gives unity gain at DC; a zero sum would produce infinities or
			// NaN.
			var sum = sample.Sum();
			for (int i = 0; i < size; ++i)
				sample[i] = sample[i]/sum;
			return sample;
		}
		public NormalizedKaiserWindowedSinc()
		{
			_kaiserWindow = new KaiserWindowedSinc();
		}
	}
}
