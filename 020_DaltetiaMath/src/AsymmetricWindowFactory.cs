using System;
using System.Linq;

namespace Daltetia.Math
{
    /// <summary>
    /// Rolling off the tails of a SINC pulse a.k.a. Lanczos window or SIN(σ)/σ with Hamming window to
    /// produce an asymmetric Hamming window.  This is to get rid of mathematically correct but
    /// unwanted ringing artifacts that occure during an impulse response's resizing.
    /// </summary>
    internal sealed class AsymmetricWindowFactory
    {
        /// <summary>
        /// α and β = 1 - α are the Hamming weights, so Hamming(0, N) is α - β = 0.08 at the very
        /// edge.
        /// </summary>
        const double α = 0.54;
        const double β = 1 - α;
        /// <summary>
        /// Builds a window of ones whose two ends taper with the rising half of a Hamming curve.
        /// The left taper scales with the distance to centre, the right one with the remainder,
        /// both times softness.
        /// </summary>
        public double[] Create(int centre, double softness, int outputVectorSize)
        {
            // Keep centre inside 0..outputVectorSize-1 so both tapers come from a position in the
            // array.
            if (centre < 0)
                centre = 0;
            if (centre >= outputVectorSize)
                centre = outputVectorSize-1;

            var values = Enumerable.Repeat(1.0, outputVectorSize)
                .ToArray();

            double s = softness;

            var lhs = centre - 1;
            var rhs = outputVectorSize - lhs;
            var lhsLevel = lhs * s;
            var lhsVar = lhs / 2.0 * s;
            // Only the first half of the lhsLevel-long curve is written. E.g. centre 101, softness
            // 0.02 gives lhsLevel 2 and lhsVar 1, so only values[0] becomes 0.08.
            for (int i = 0; i < lhsLevel; i++)
            {
                if (i < lhsVar)
                    values[i] = Hamming(i, lhsLevel);
            }
            lhsVar = rhs / 2.0 * s;
            lhsLevel = rhs * s;
            // Mirror of the left taper: i counts inward from the last element.
            for (int i = 0; i < rhs; i++)
            {
                if (i < lhsVar)
                    values[outputVectorSize - i - 1] = Hamming(i, lhsLevel);
            }
            return values;
        }

        internal double Hamming(int n, double N)
        {
            return α - β * System.Math.Cos(n == 0 ? 0 : 2 * System.Math.PI * n / (N - 1));
        }
    }
}
