/*
 * Computes a discrete Fourier transform of real samples by multiply-adding each sample with
 * precomputed twiddle factors. Fetch builds, for one sample count, a list per output bin holding
 * all of that bin's factors, and stores it in a dictionary keyed by the count. Repeated transforms
 * of the same length reuse that table, leaving Parse only the sums.
 */
using System;
using System.Collections.Generic;
namespace Daltetia.Math
{
    public sealed class DiscreteFourierTransform
    {
        /// <summary>
        /// Holds N² complex factors for each cached length, and entries are never removed.
        /// </summary>
        private Dictionary<int, KList> _ranges;
        public Complex[] Parse(double[] samples)
        {
            var size = samples.Length;
            if (size == 0)
                throw new ArgumentException("values expected");
            var kRanges = Fetch(size);
            var a = new Complex[size];
            var negative = new Complex(0, -1);
            foreach (var k in kRanges)
            {
                var sum = new Complex();
                // Computes a[n] = Σ samples[m]·e^(−i2πmn/N). For N 2 this gives x0+x1 and x0−x1.
                foreach (var t in k.ThetaValues)
                    sum += samples[t.index]*t.value;
                a[k.index] = sum;
            }
            return a;
        }
        private KList Fetch(int sampleSize)
        {
            if (_ranges.TryGetValue(sampleSize, out KList entry))
                return entry;
            var kRanges = new KList();
            var negative = new Complex(0, -1);
            for (var n = 0; n < sampleSize; n++)
            {
                var k = new KValue {index = n, value = n/(double) sampleSize};

                kRanges.Add(k);
                var arry = k.ThetaValues;
                for (int m = 0; m < sampleSize; m++)
                {
                    var t = Constants.twoπ*m*k.value;
                    // negative*-t equals +t·i, and Complex.Exp negates the sine term, so j is
                    // e^(−i·t).
                    var j = Complex.Exp(negative*-t);
                    arry.Add(new TValue {index = m, value = j});
                }
            }
            _ranges.Add(sampleSize, kRanges);
            return kRanges;
        }
        public DiscreteFourierTransform()
        {
            _ranges = new Dictionary<int, KList>();
        }

        private class KList : List<KValue>
        {

        }
        private class KValue
        {
            public List<TValue> ThetaValues { get; }
            public int index;
            public double value;
            public KValue()
            {
                ThetaValues = new List<TValue>();
            }
        }
        private class TValue
        {
            public int index;
            public Complex value;
        }
    }
}
