/*
 * Computes the same forward transform as DiscreteFourierTransform but forms every rotation factor
 * inside the loop, with no cache, at a cost of N² exponentials per call.
 */
using System;

namespace Daltetia.Math
{
    /// <summary>
    /// Discrete Fourier transform calculator
    /// </summary>
    internal sealed class DiscreteFourierTransformUnOptimzied
    {
        public Complex[] Parse(double[] samples)
        {
            int N = samples.Length;

            if (N == 0)
                throw new ArgumentException("values expected");

            var resultSet = new Complex[N];
            //http://en.wikipedia.org/wiki/Twiddle_factor
            var twiddleFactor = new Complex(0, -1);

            for (int k = 0; k < N; k++)
            {
                Complex result = new Complex();
                for (int n = 0; n < N; n++)
                {
                    // The angle is 2π·n·k/N; e.g. N=2, k=1, n=1 gives π, so the factor is −1.
                    var theta = 2.0 * System.Math.PI * n * (k / (double)N);
                    var complex = twiddleFactor * -theta;
                    result += samples[n] * Complex.Exp(complex);
                }
                resultSet[k] = result;
            }
            return resultSet;
        }
    }
}
