/*
 * Builds shelf calculators that differ only in what they pass to
 * ShelfFilterCofficientsCalculatorTemplate. The high shelf uses a direction factor of 2.0 and the
 * low shelf −2.0. Each also gets a slope mapping, a modifier of the linear gain, and a bend that
 * either inverts the mapped slope (from-zero-dB mode) or passes it through.
 */
using System;

namespace Daltetia.Graphing.Services {
  public sealed class ShelfFilterCofficientsCalculatorFactory {
    public IFilterCofficientsCalculator CreateHighShelf(bool isCalcFromZeroDb, BiquadConformalMapFactory factory ) {
      var freqModifier = isCalcFromZeroDb ? CreateFromZeroDbFreqModifier() : CreateFreqModifier();
      var bend = isCalcFromZeroDb ? new Func<double, double>( bend1 => 1 / bend1 ) : new Func<double, double>( bend1 => bend1 );
      // Slope 24 maps to 2 here and to 0.5 for the low shelf.
      return new ShelfFilterCofficientsCalculatorTemplate( factory, 2.0, slope => slope / 12.0, freqModifier, bend );
    }
    public IFilterCofficientsCalculator CreateLowShelf(bool isCalcFromZeroDb, BiquadConformalMapFactory factory) {
      var freqModifier = isCalcFromZeroDb ? CreateFromZeroDbFreqModifier() : CreateFreqModifier();
      var bend = isCalcFromZeroDb ? new Func<double, double>( bend1 => 1 / bend1 ) : new Func<double, double>( bend1 => bend1 );
      return new ShelfFilterCofficientsCalculatorTemplate( factory, -2.0, slope => 12.0 / slope, freqModifier, bend );
    }
    /// <summary>
    /// For a linear gain a in (0.5, 2) this returns sqrt(a); a ≥ 2 gives √2 and a ≤ 0.5 gives 1/√2.
    /// The result therefore stays within [1/√2, √2].
    /// </summary>
    Func<double, double> CreateFromZeroDbFreqModifier() {
      var root2 = System.Math.Sqrt(2.0);
      var fini = 1.0/root2;
      return a => {
        var f = fini;
        if ( a < 2.0 && a > 0.5 )
          return System.Math.Sqrt( a );
        if ( a > 1 )
          return root2;

        return f;
      };
    }
    /// <summary>
    /// Shares the middle band with the zero-dB variant, but outside it scales a itself: a = 4 gives
    /// 4/√2 ≈ 2.83, and a = 0.25 gives 0.25·√2 ≈ 0.354.
    /// </summary>
    Func<double, double> CreateFreqModifier() {
      var root2 = System.Math.Sqrt( 2.0 );
      return a => {
        var f = a * root2;
        if ( a < 2.0 && a > 0.5 )
          f = System.Math.Sqrt( a );
        else if ( a > 1.0 )
          f = a / root2;
        return f;
      };
    }
  }
}
