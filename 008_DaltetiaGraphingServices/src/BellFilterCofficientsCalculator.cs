/*
 * Computes one peaking biquad from a frequency, a boost in dB and a width. A prototype with zero
 * single-delay terms is built from the gain and width, then moved to freq by the shared
 * BiquadConformalMapFactory, whose SampleRate also shapes the width correction. A boost whose
 * magnitude is under the default 0.1 threshold returns a unity biquad.
 */
using System;

namespace Daltetia.Graphing.Services {
  public sealed class BellFilterCofficientsCalculator {
    readonly BiquadConformalMapFactory _bdqFactory;
    readonly Threshold _boostCutThreshold;
    readonly BiquadFactory _biquadFactory;
    public Biquad[] Calc( double freq, double boost, double width ) {
      if ( _boostCutThreshold.IsBelow( boost ) )
        return new[] {_biquadFactory.CreateNullBiquad()};
      var omega = 2.0 * System.Math.PI * freq / _bdqFactory.SampleRate;
      // For omega in (0, π), sin(omega) < omega, so this ratio is 1 near zero frequency and grows
      // with frequency, widening the bandwidth term. Below a 96000 sample rate only its square
      // root is used.
      var alpha = omega / System.Math.Sin( omega );
      if ( _bdqFactory.SampleRate < 96000 ) {
        alpha = System.Math.Sqrt( alpha );
      }

      // This is the square root of the linear gain: 12 dB gives sqrt(3.981) ≈ 1.995.
      var @as = System.Math.Sqrt(System.Math.Pow(10.0, boost / 20.0));
      // With width 1 and alpha 1, this is 2 and its square root is about 1.414.
      var powers2widthalpha = System.Math.Pow( 2.0, width * alpha );
      var powers2widthalphaWithBoost = System.Math.Sqrt( powers2widthalpha );
      var alphaOrg = 1.0 / ( powers2widthalpha - 1 + @as * powers2widthalphaWithBoost );
      var Q = powers2widthalpha * @as;
      var bq = new Biquad {
        b1 = 0.0,
        b2 = ( @as * powers2widthalphaWithBoost + 1.0 - powers2widthalpha ) * alphaOrg,
        a0 = @as * ( Q - @as + powers2widthalphaWithBoost ) * alphaOrg,
        a1 = 0.0,
        a2 = @as * ( -Q + powers2widthalphaWithBoost + @as ) * alphaOrg
      };
      bq = _bdqFactory.Calc( bq, freq );
      return new[] {bq};
    }


    public BellFilterCofficientsCalculator( BiquadConformalMapFactory factory ) {
      _bdqFactory = factory;
      _boostCutThreshold = new Threshold();
      _biquadFactory = new BiquadFactory();
    }
  }
}
