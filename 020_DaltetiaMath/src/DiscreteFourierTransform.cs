/*
 * Computes a forward discrete Fourier transform of real samples with precomputed rotation factors.
 * The first call for a given length builds a table holding one entry per output bin, each with N
 * complex factors. Later calls of that length on the same instance reuse the table, so each call
 * only multiplies and sums.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.Math
{
    public sealed class DiscreteFourierTransform
    {
        /// <summary>
        /// Keyed by sample count; each entry holds N×N factors and is kept for the life of the
        /// instance.
        /// </summary>
        Dictionary<int, KList> _ranges;

        #region Nested type: KList
        class KList : List<KValue>
        {
        }
        #endregion

        #region Nested type: KValue
        class KValue
        {
            public KValue()
            {
                ThetaValues = new List<TValue>();
            }
            public int index;
            public List<TValue> ThetaValues { get; }
            public double value;
        }
        #endregion

        #region Nested type: TValue
        class TValue
        {
            public int index;
            public Complex value;
        }
        #endregion

        public Complex[] Parse(double[] samples)
        {
            int N = samples.Length;

            if (N == 0)
                throw new ArgumentException("values expected");

            var theta = Fetch(N);

            var resultSet = new Complex[N];
            //http://en.wikipedia.org/wiki/Twiddle_factor
            var twiddleFactor = new Complex(0, -1);

            // Each bin k sums samples[n]·e^(−2πi·n·k/N) over n.
            foreach (var k in theta)
            {
                Complex result = new Complex();
                foreach (var n in k.ThetaValues)
                {
                    result += samples[n.index] * n.value;
                }
                resultSet[k.index] = result;
            }
            return resultSet;
        }

        KList Fetch(int sampleSize)
        {
            KList set;
            // Reuses the table already built for this length.
            if (_ranges.TryGetValue(sampleSize, out set))
                return set;
            set = new KList();
            var twiddleFactor = new Complex(0, -1);

            for (int k = 0; k < sampleSize; k++)
            {
                var kVal = new KValue()
                {
                    index = k,
                    value = k / (double)sampleSize,
                };
                set.Add(kVal);
                var thetaValues = kVal.ThetaValues;
                for (int n = 0; n < sampleSize; n++)
                {
                    var theta = 2.0 * System.Math.PI * n * kVal.value;
                    // (0,−1)·(−θ) is (0, θ), and Complex.Exp negates the imaginary part, giving
                    // cos θ − i·sin θ; e.g. N=4, k=1, n=1 gives θ = π/2 and the factor −i.
                    var complex = Complex.Exp(twiddleFactor * -theta);
                    thetaValues.Add(new TValue() { index = n, value = complex});
                }
            }
            _ranges.Add(sampleSize,set);
            return set;
        }

        public DiscreteFourierTransform()
        {
            _ranges = new Dictionary<int, KList>();
        }
    }
}
