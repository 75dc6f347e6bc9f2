/*
 * Builds Kaiser-windowed sinc filter coefficients by multiplying a sinc curve centred on the
 * array's middle by a Kaiser-Bessel window. Windows are cached per instance for each size and
 * alpha pair, so repeated calls with the same pair only recompute the sinc.
 */
using System.Collections.Generic;
using System;

namespace Daltetia.Math
{
    internal class KaiserWindowedSinc : IDspWindowService
    {
        /// <summary>
        /// Keyed by "size_alpha" text; an alpha is passed to the window builder as its beta.
        /// </summary>
        private readonly Dictionary<string, double[]> _windows;

        internal double Sinc(double theta)
        {
            var inf = System.Math.Sin(theta) / theta;
            // At theta 0 the division is 0/0 and gives NaN, which is replaced with the limit value
            // 1.
            return double.IsNaN(inf)
                ? 1
                : inf;
        }

        /// <summary>
        /// Create windowed sinc of given size and alpha
        /// http://auditory.org/postings/matlabvsoctave/index.html
        /// http://www.dsprelated.com/showcode/144.php
        /// http://dspguru.com/src/utils/windowing_utils.c
        /// </summary>
        /// <param name="size">Number of FIR coefficients</param>
        /// <param name="alpha">Kaiser window alpha value</param>
        /// <param name="x">Additional componnet, typically 0.5</param>
        /// <returns>Windowed Sinc values</returns>
        public double[] Create(int size, float alpha, float x)
        {
            if (size < 2)
                throw new ArgumentOutOfRangeException("size", "Expecting >= 2");
            if (alpha <= 0)
                throw new ArgumentOutOfRangeException("alpha", "Non negative real number expected > 0");
            var kaiserValues = Fetch(size, alpha);
            var windowValues = new double[size];

            for (int i = 0; i < size; i++)
            {
                // The distance from the centre is scaled by 2π·x; with x 0.5 and size 3 the inputs
                // are −π, 0 and π, giving about 0, 1 and about 0 before windowing.
                var sincInput = x * 2.0 * System.Math.PI * (i - ((size - 1) / 2.0));
                windowValues[i] = this.Sinc(sincInput) * kaiserValues[i];
            }

            return windowValues;
        }

        private double[] Fetch(int size, float alpha)
        {
            double[] windows;
            
            // Alpha is formatted as text, so float values that print the same share a cached
            // window.
            var key = string.Format("{0}_{1}", size, alpha);
            if(_windows.TryGetValue(key, out windows))
            {
                return windows;
            }
            var builder = new KaiserBesselWindowBuilder();
            windows = builder.Create(size, alpha);
            _windows.Add(key, windows);
            return windows;
        }
        public KaiserWindowedSinc()
        {
            _windows = new Dictionary<string, double[]>();
        }
    }
}
