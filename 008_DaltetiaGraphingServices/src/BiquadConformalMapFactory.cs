/*
 * Moves a biquad designed for a quarter of the sample rate to a target frequency. It substitutes
 * z^-1 with (z^-1 + t)/(1 + t·z^-1), then rescales so the denominator's leading term is 1. Set
 * SampleRate before calling Calc, because its setter also refreshes the angular step. The
 * constructor starts at 96000.
 */
using System;

namespace Daltetia.Graphing.Services {
  public sealed class BiquadConformalMapFactory {
    double _sampleRate;
    double _angularStep;
    public double SampleRate {
      get => _sampleRate;
      set {
        _sampleRate = value;
        _angularStep = 2.0 * System.Math.PI / _sampleRate;
      }
    }
    public Biquad Calc( Biquad biquad, double frequency ) {
      var omega = _angularStep * frequency;
      var result = new Biquad();
      // t = tan((omega − π/2)/2). At frequency = SampleRate/4, omega is π/2, so t = 0, div = 1 and
      // the input comes back unchanged.
      var tan = System.Math.Tan( 0.5 * ( omega - System.Math.PI / 2 ) );
      var tan2 = 2 * tan;
      var tanSq = tan * tan;
      var tanSqPlusOne = 1 + tanSq;
      var div = 1.0 / ( 1.0 + tan * biquad.b1 + tanSq * biquad.b2 );
      result.a0 = ( biquad.a0 + tan * biquad.a1 + tanSq * biquad.a2 ) * div;
      result.a1 = ( tan2 * ( biquad.a0 + biquad.a2 ) + tanSqPlusOne * biquad.a1 ) * div;
      result.a2 = ( tanSq * biquad.a0 + tan * biquad.a1 + biquad.a2 ) * div;
      result.b1 = ( tan2 * ( 1.0 + biquad.b2 ) + tanSqPlusOne * biquad.b1 ) * div;
      result.b2 = ( tanSq + tan * biquad.b1 + biquad.b2 ) * div;
      return result;
    }
    public Biquad CalcFirstOrder( Biquad biquad, double frequency ) {
      var bq = Calc( biquad, frequency );
      // Shifts the mapped z^-2 terms into the single-delay slots and clears the second-order ones.
      bq.a1 = bq.a2;
      bq.a2 = 0.0;
      
      bq.b1 = bq.b2;
      bq.b2 = 0.0;
      return bq;
    }
    public BiquadConformalMapFactory() {
      SampleRate = 96000;
    }
  }
}
