/*
 * Converts complex responses to dB magnitudes for the first Range.Steps entries only;
 * complexResponse must have at least that many entries.
 */
using Daltetia.Math;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    public abstract class FiniteImpulseResponseCalculatorBase
    {
        protected ResponseFreqRangeCollection Range;

        protected double[] Calc(Complex[] complexResponse)
        {
            var responses = new double[Range.Steps];
            for (var i = 0; i < Range.Steps; i++)
            {
                responses[i] = FirMagnitude(complexResponse[i]);
            }

            return responses;
        }

        private double FirMagnitude(Complex complexResponse)
        {
            var hr = new Complex(1, 0);
            hr *= complexResponse;

            // Takes 20 log10 of the modulus and clamps it to ±1000 dB, so a zero response, whose
            // log is negative infinity, stays finite. A modulus of 0.5 gives about -6.02 dB.
            var dbresponse = 20 * Math.Log10(hr.Modulus);

            if (dbresponse < -1000) dbresponse = -1000;
            if (dbresponse > 1000) dbresponse = 1000;

            return dbresponse;
        }

        protected FiniteImpulseResponseCalculatorBase(ResponseFreqRangeCollection range)
        {
            Range = range;
        }
    }
}
