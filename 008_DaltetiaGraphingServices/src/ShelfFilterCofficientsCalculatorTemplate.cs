/*
 * Computes one shelf biquad from a frequency, a boost in dB and a slope. A prototype is built from
 * the linear gain and a beta term, then moved by the conformal map to freq multiplied by the
 * mapped slope. The direction factor, slope mapping, gain modifier and bend are supplied by
 * ShelfFilterCofficientsCalculatorFactory. A boost under the default 0.1 threshold returns a unity
 * biquad.
 */
using System;

namespace Daltetia.Graphing.Services {
  sealed class ShelfFilterCofficientsCalculatorTemplate : IFilterCofficientsCalculator {
    readonly BiquadConformalMapFactory _bdqFactory;
    readonly double _root2;
    readonly Threshold _boostCutThreshold;
    readonly BiquadFactory _biquadFactory;
    readonly double _shelfDirectionFactor;
    readonly Func<double, double> _slopeModifier;
    readonly Func<double, double> _frequencyModifier;
    readonly Func<double, double> _bendModifier;
    public Biquad[] Calc( double freq, double boost, double slope ) {
      if ( _boostCutThreshold.IsBelow( boost ) )
        return new[] { _biquadFactory.CreateNullBiquad() };

      var modifiedSlope = _slopeModifier( slope );

      // Slope 12 gives √2.
      var denominator = _root2 * 12 / slope;

      var @as = System.Math.Pow(10, boost / 20.0);

      // For a high shelf at slope 24, the mapping gives slope/12 = 2, and the inverting bend turns
      // that into 0.5, so the map below works at freq·0.5.
      modifiedSlope = _bendModifier( modifiedSlope );
      var modifiedF = _frequencyModifier( @as );
      var wSins = modifiedF * modifiedF;
      // Inside the (0.5, 2) gain band, F² = a and the ratio reduces to 1/a, so beta = a^(−1/4).
      // For example, 6 dB (a ≈ 1.995) gives beta ≈ 0.841.
      var beta = System.Math.Sqrt( System.Math.Sqrt( ( wSins - 1 ) / ( @as * @as - wSins ) ) );
      var eSqrd = beta * beta;
      var @as1 = System.Math.Sqrt(@as);
      var eProd = @as1 * beta;
      var eProdSqrd = eProd * eProd;
      var betaFactor = denominator * beta;
      var eProdFactor = denominator * eProd;
      // div rescales every term so the denominator's leading term is 1. The direction factor's
      // sign flips the single-delay terms between high and low shelf.
      var div = 1.0 / ( 1.0 + betaFactor + eSqrd );
      var bq = new Biquad {
        b1 = _shelfDirectionFactor * ( 1.0 - eSqrd ) * div,
        b2 = ( 1.0 - betaFactor + eSqrd ) * div,
        a0 = ( 1.0 + eProdFactor + eProdSqrd ) * div,
        a1 = _shelfDirectionFactor * ( 1.0 - eProdSqrd ) * div,
        a2 = ( 1.0 - eProdFactor + eProdSqrd ) * div
      };
      bq = _bdqFactory.Calc( bq, freq * modifiedSlope );
      return new[] {
        bq
      };
    }
    public ShelfFilterCofficientsCalculatorTemplate( BiquadConformalMapFactory factory, double shelfDirectionFactor, Func<double, double> slopeModifier, Func<double, double> frequencyModifier, Func<double, double> bendModifier ) {
      _bendModifier = bendModifier;
      _frequencyModifier = frequencyModifier;
      _slopeModifier = slopeModifier;
      _shelfDirectionFactor = shelfDirectionFactor;
      _bdqFactory = factory;
      _root2 = System.Math.Sqrt( 2.0 );
      _boostCutThreshold = new Threshold();
      _biquadFactory = new BiquadFactory();
    }
  }
}
