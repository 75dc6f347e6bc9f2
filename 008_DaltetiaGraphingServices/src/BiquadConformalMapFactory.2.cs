/*
 * Moves a prototype section to a target frequency; the mapping leaves the section unchanged at a
 * quarter of the sample rate. Setting SampleRate also sets _angularStep, which Calc uses to turn a
 * frequency in Hz into radians per sample. CalcFirstOrder reuses Calc and moves the result into
 * the first-order slots.
 */
using System;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    public sealed class BiquadConformalMapFactory
    {
        private double _sampleRate;
        private double _angularStep;

        public double SampleRate
        {
            get
            {
                return _sampleRate;
            }

            set
            {
                _sampleRate = value;
                // Setting the rate also refreshes _angularStep, so the two always agree; a rate of
                // 0 makes the step infinite.
                _angularStep = 2 * Math.PI / _sampleRate;
            }
        }

        public BiquadConformalMapFactory()
        {
            SampleRate = 96000;
        }

        public Biquad Calc(Biquad biquad, double frequency)
        {
            var wDigital = _angularStep * frequency;
            Biquad retval;
            retval.a0 = 0;
            retval.a1 = 0;
            retval.a2 = 0;
            retval.b1 = 0;
            retval.b2 = 0;

            // Substitutes (z^-1 + k)/(1 + k z^-1) for z^-1 and renormalises by the new leading
            // denominator term. At 24000 Hz with a 96000 Hz rate, k is 0 and the section comes
            // back unchanged.
            var k = Math.Tan((0.5 * (wDigital - 0.5 * Math.PI)));
            var k2 = 2 * k;
            var k2sqrd = k * k;
            var denom1 = 1 + k2sqrd;
            var denom = 1 / (1 + k * biquad.b1 + k2sqrd * biquad.b2);

            retval.a0 = (biquad.a0 + k * biquad.a1 + k2sqrd * biquad.a2) * denom;
            retval.a1 = (k2 * (biquad.a0 + biquad.a2) + denom1 * biquad.a1) * denom;
            retval.a2 = (k2sqrd * biquad.a0 + k * biquad.a1 + biquad.a2) * denom;
            retval.b1 = (k2 * (1 + biquad.b2) + denom1 * biquad.b1) * denom;
            retval.b2 = (k2sqrd + k * biquad.b1 + biquad.b2) * denom;

            return retval;
        }

        public Biquad CalcFirstOrder(Biquad biquad, double frequency)
        {
            var retval = Calc(biquad, frequency);
            // Shifts the z^-2 terms of the mapped result into the z^-1 slots and clears the z^-2
            // slots.
            retval.a1 = retval.a2;
            retval.a2 = 0;
            retval.b1 = retval.b2;
            retval.b2 = 0;

            return retval;
        }
    }
}
