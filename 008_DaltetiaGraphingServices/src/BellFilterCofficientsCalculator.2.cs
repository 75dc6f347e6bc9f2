/*
 * Builds a one-section peaking filter from freq, a boost in dB and a width. It computes a
 * prototype with b1 and a1 at zero, then moves it to freq with BiquadConformalMapFactory.Calc.
 * Boosts whose magnitude is under the Threshold (0.1 dB by default) yield the unity section.
 */
using System;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    public sealed class BellFilterCofficientsCalculator
    {
        private readonly BiquadConformalMapFactory _bdqFactory;
        private readonly Threshold _boostCutThreshold;
        private readonly BiquadFactory _biquadFactory;

        public Biquad[] Calc(double freq, double boost, double width)
        {
            if (_boostCutThreshold.IsBelow(boost))
                return new[] { _biquadFactory.CreateNullBiquad() };

            var omega = 2.0f * Math.PI * freq / _bdqFactory.SampleRate;
            // omega / sin(omega) is at least 1 and grows with frequency, which widens the
            // prototype. At 1000 Hz and 48000 Hz it is about 1.0029, and below 96000 Hz its square
            // root, about 1.0014, is used instead.
            double k = omega / Math.Sin(omega);

            if (_bdqFactory.SampleRate < 96000)
                k = Math.Sqrt(k);

            var a = Math.Pow(10, boost / 20);
            var a2 = Math.Sqrt(a); 
            var kk = Math.Pow(2, width * k);
            
            var beta = Math.Sqrt(kk);
            var temp = 1 / (kk - 1 + a2 * beta);
            var temp1 = kk * a2;

            // Inside this initializer the left-hand a2 is the Biquad field, while the right-hand
            // a2 is the local square root of the linear gain.
            var coeffs = new Biquad
                        {
                            b1 = 0f,
                            b2 = (a2 * beta + 1 - kk) * temp,
                            a0 = a2 * (temp1 - a2 + beta) * temp,
                            a1 = 0f,
                            a2 = a2 * (-temp1 + beta + a2) * temp
                        };

            coeffs = _bdqFactory.Calc(coeffs, freq);

            return new[] { coeffs };
        }

        public BellFilterCofficientsCalculator(BiquadConformalMapFactory factory)
        {
            _bdqFactory = factory;
            _boostCutThreshold = new Threshold();
            _biquadFactory = new BiquadFactory();
        }
    }
}
