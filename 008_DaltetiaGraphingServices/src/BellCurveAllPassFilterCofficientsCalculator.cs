/*
 * Produces one all-pass biquad for a centre frequency and width. Frequencies of 25000 and above
 * get a unity biquad instead. The numerator mirrors the denominator, so the magnitude stays at
 * unity and only the phase changes.
 */
using System;

namespace Daltetia.Graphing.Services {
  public sealed class BellCurveAllPassFilterCofficientsCalculator {
    readonly BiquadConformalMapFactory _bdqFactory;
    readonly Threshold _boostCutThreshold;
    readonly BiquadFactory _biquadFactory;
    public Biquad[] Calc( double freq, double width ) {
      var bq = _biquadFactory.CreateNullBiquad();
      if ( freq < 25000.0 ) {
        // The angular frequency is prewarped to 2·SampleRate·tan(π·freq/SampleRate), so the
        // bilinear mapping lands exactly on freq.
        var angularfreq = 2.0 * _bdqFactory.SampleRate * System.Math.Tan(System.Math.PI * freq / _bdqFactory.SampleRate);
        width /= 2.0;
        var k = System.Math.Pow(2.0, width);
        k -= System.Math.Pow(2.0, -width);
        // k = 1/(2^(w/2) − 2^(−w/2)). For example, width 2 gives 1/(2 − 0.5) ≈ 0.667.
        k = 1.0 / k;
        var a1 = angularfreq * angularfreq * k;
        var b1b2 = 4.0 * _bdqFactory.SampleRate * _bdqFactory.SampleRate * k;
        var a = 2.0 * _bdqFactory.SampleRate * angularfreq;
        var org = b1b2 + a1 + a;
        bq.b1 = ( -2.0 * b1b2 + 2.0 * a1 ) / org;
        bq.b2 = ( b1b2 + a1 - a ) / org;
        // The numerator is the denominator reversed (b2, b1, 1), which is what makes the section
        // all-pass.
        bq.a0 = bq.b2;
        bq.a1 = bq.b1;
        bq.a2 = 1;

      }

      return new[] { bq };
    }


    public BellCurveAllPassFilterCofficientsCalculator( BiquadConformalMapFactory factory ) {
      _bdqFactory = factory;
      _boostCutThreshold = new Threshold();
      _biquadFactory = new BiquadFactory();
    }
  }
}
