/*
 * Produces a flat 0 dB curve: every step gets the complex value 1, and 20·log10(1) = 0.
 */
using Daltetia.Math;

namespace Daltetia.Graphing.Services {
  public sealed class FlatFiniteImpulseResponseCalculator : FiniteImpulseResponseCalculatorBase {
    public double[] Calc() {
      var c = new Complex[Range.Steps];
      for ( var i = 0; i < Range.Steps; i++ ) {
        c[i] = new Complex( 1, 0 );
      }
      return Calc( c );
    }
    public FlatFiniteImpulseResponseCalculator( ResponseFreqRangeCollection range ) : base( range ) {
    }
  }
}
