/*
 * Builds one second-order all-pass section from a centre frequency and a width. Below 25000 Hz it
 * prewarps the frequency against the sample rate held by the shared BiquadConformalMapFactory and
 * writes the coefficients directly, with no conformal mapping step. At or above 25000 Hz it
 * returns the unity section from BiquadFactory unchanged.
 */
using System;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    public sealed class BellCurveAllPassFilterCofficientsCalculator
    {
        private readonly BiquadConformalMapFactory _bdqFactory;
        private readonly Threshold _boostCutThreshold;
        private readonly BiquadFactory _biquadFactory;

        public Biquad[] Calc(double freq, double width)
        {
            Biquad coeffs = _biquadFactory.CreateNullBiquad();

            if (freq < 25000)
            {
                double prewarp = 2 * _bdqFactory.SampleRate * Math.Tan(Math.PI * freq / _bdqFactory.SampleRate);
                // Only half the width reaches gamma: width 2 gives 2^1 - 2^-1 = 1.5, so gamma is
                // about 0.667.
                width = width / 2;

                double gamma = Math.Pow(2, width);
                gamma -= Math.Pow(2, -width);
                gamma = 1 / gamma;

                double numerator = prewarp * prewarp * gamma;
                double denominator = 4f * _bdqFactory.SampleRate * _bdqFactory.SampleRate * gamma;
                double denominator1 = 2 * _bdqFactory.SampleRate * prewarp;
                double denominatorConform = denominator + numerator + denominator1;

                coeffs.b1 = (-2 * denominator + 2 * numerator) / denominatorConform;
                coeffs.b2 = (denominator + numerator - denominator1) / denominatorConform;
                // The numerator mirrors the denominator (b2, b1, 1 against 1, b1, b2), which keeps
                // the magnitude at 1 at every frequency and shapes only the phase.
                coeffs.a0 = coeffs.b2;
                coeffs.a1 = coeffs.b1;
                coeffs.a2 = 1;
            }
            
            return new[] { coeffs };
        }

        public BellCurveAllPassFilterCofficientsCalculator(BiquadConformalMapFactory factory)
        {
            _bdqFactory = factory;
            _boostCutThreshold = new Threshold();
            _biquadFactory = new BiquadFactory();
        }
    }
}
