/*
 * Evaluates an FIR filter's magnitude in dB at Range.Steps log-spaced frequencies. At each
 * frequency it sums every tap against a unit phasor, then hands the complex sums to the base class
 * for dB conversion and clamping.
 */
using Daltetia.Math;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    public sealed class FiniteImpulseResponseCalculator : FiniteImpulseResponseCalculatorBase
    {
        public double[] Calc(double[] firCoeffs, double startFreq = 20)
        {
            // This is the ratio between neighbouring frequencies: 20 to 20000 Hz over 4 steps
            // gives 1000^(1/3) = 10, so the points are 20, 200, 2000 and 20000 Hz. The sweep
            // starts at startFreq, not Range.StartFrequency, so any other start value shifts every
            // point.
            var stepRatio = Math.Pow(Range.EndFrequency / Range.StartFrequency, 1.0 / (Range.Steps - 1));
            var freq = startFreq;
            var respCmplx = new Complex[Range.Steps];

            for (var step = 0; step < Range.Steps; step++)
            {
                var w = Math.PI * freq / Range.SampleRate;
                var sum = default(Complex);
                var lastTap = firCoeffs.Length - 1;

                // Every tap, the last included, is summed. An empty coefficient array gives a sum of
                // 0, which clamps to -1000 dB.
                for (var tap = 0; tap <= lastTap; tap++)
                {
                    var coeff = new Complex(firCoeffs[tap], 0);
                    var angle = tap * w;
                    var phasor = new Complex(Math.Cos(angle), -Math.Sin(angle));
                    sum += coeff * phasor;
                }

                respCmplx[step] = sum;
                freq *= stepRatio;
            }

            return base.Calc(respCmplx);
        }

        public FiniteImpulseResponseCalculator(ResponseFreqRangeCollection range) : base(range)
        {
        }
    }
}
