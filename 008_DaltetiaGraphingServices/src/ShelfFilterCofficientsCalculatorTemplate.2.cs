/*
 * Computes one shelf section. It builds a prototype from the boost in dB and the slope, then maps
 * it with BiquadConformalMapFactory to freq scaled by the modified slope. The injected modifiers
 * and direction factor from ShelfFilterCofficientsCalculatorFactory are all that separate high
 * shelves from low. Boosts below the Threshold give the unity section.
 */
using System;
using Daltetia.Math;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    internal sealed class ShelfFilterCofficientsCalculatorTemplate : IFilterCofficientsCalculator
    {
        readonly BiquadConformalMapFactory _bdqFactory;
        readonly double _root2;
        readonly Threshold _boostCutThreshold;
        readonly BiquadFactory _biquadFactory;

        readonly double _shelfDirectionFactor;
        readonly Func<double, double> _slopeModifier;
        readonly Func<double, double> _frequencyModifier;
        readonly Func<double, double> _bendModifier;

        public Biquad[] Calc(double freq, double boost, double slope)
        {
            if (_boostCutThreshold.IsBelow(boost)) return new[] { _biquadFactory.CreateNullBiquad() };

            var modSlope = _slopeModifier(slope);

            // k11 uses the raw slope: slope 12 gives root 2 and slope 6 gives 2 root 2.
            var k11 = _root2*12/slope;
            var a = Math.Pow(10, boost/20);
            modSlope = _bendModifier(modSlope);
            var k1 = _frequencyModifier(a);
            var w = k1*k1; 
            // When the frequency modifier returns sqrt(a), w equals a and this fourth root reduces
            // to a^-1/4: at 6 dB, a ≈ 1.995 and k ≈ 0.841. For cuts in that band both parts of the
            // ratio are negative, so the ratio stays positive.
            var k = Math.Sqrt(Math.Sqrt((w - 1) / (a*a - w))); 
            var tuA0 = k*k;
            var beta = Math.Sqrt(a)*k;
            var betaSqrd = beta*beta; 
            var g = k11*k;
            var gBeta = k11*beta; 
            // Dividing by 1 + g + tuA0 makes the leading denominator term 1, as Biquad expects.
            var denom = 1/(1 + g + tuA0);
            
            var coeffs = new Biquad
                {
                    b1 = _shelfDirectionFactor*(1 - tuA0)*denom,
                    b2 = (1 - g + tuA0)*denom,
                    a0 = (1 + gBeta + betaSqrd)*denom,
                    a1 = _shelfDirectionFactor*(1 - betaSqrd)*denom,
                    a2 = (1 - gBeta + betaSqrd)*denom
                };

            // With slope 12 on either shelf and either modifier set, modSlope is 1, so the shelf
            // is placed at freq itself.
            coeffs = _bdqFactory.Calc(coeffs, freq * modSlope);

            return new[] { coeffs };
        }

        public ShelfFilterCofficientsCalculatorTemplate(BiquadConformalMapFactory factory, 
                                                                 double shelfDirectionFactor, 
                                                                 Func<double, double> slopeModifier, 
                                                                 Func<double, double> frequencyModifier, 
                                                                 Func<double, double> bendModifier)
        {
            _bendModifier = bendModifier;
            _frequencyModifier = frequencyModifier;
            _slopeModifier = slopeModifier;
            _shelfDirectionFactor = shelfDirectionFactor;
            _bdqFactory = factory;
            _root2 = Math.Sqrt(2f);
            _boostCutThreshold = new Threshold();
            _biquadFactory = new BiquadFactory();
        }
    }
}
