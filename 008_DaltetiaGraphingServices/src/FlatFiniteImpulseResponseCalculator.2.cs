/*
 * Produces a flat line: each of the Range.Steps points gets a response of 1, which the base class
 * turns into 0 dB.
 */
using Daltetia.Math;

namespace Daltetia.Graphing.Services
{
    public sealed class FlatFiniteImpulseResponseCalculator : FiniteImpulseResponseCalculatorBase
    {
        public double[] Calc()
        {
            var respCmplx = new Complex[Range.Steps];
            for (var x = 0; x < Range.Steps; x++)
            {
                respCmplx[x] = new Complex(1.0f, 0.0f);
            }

            return Calc(respCmplx);
        }

        public FlatFiniteImpulseResponseCalculator(ResponseFreqRangeCollection range) : base(range)
        {
        }
    }
}
