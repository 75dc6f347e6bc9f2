/*
 * Converts complex responses, one per frequency step in Range, into dB values clamped to ±1000.
 * Derived classes fill the complex array and call Calc, which reads Range.Steps entries.
 */
using System;
using Daltetia.Math;

namespace Daltetia.Graphing.Services {
  public abstract class FiniteImpulseResponseCalculatorBase {
    protected ResponseFreqRangeCollection Range;
    protected double[] Calc(Complex[] complexResponse) {
      var result = new double[Range.Steps];
      for (var j = 0; j < Range.Steps; j++) {
        result[j] = FirMagnitude(complexResponse[j]);
      }
      return result;
    }
    double FirMagnitude(Complex complexResponse) {
      var aCast = new Complex(1, 0);
      aCast *= complexResponse;
      var decibels = 20 * System.Math.Log10(aCast.Modulus);
      // A zero modulus gives log10(0) = negative infinity, and this clamp turns it into −1000.
      if (decibels < -1000)
        decibels = -1000;
      if (decibels > 1000)
        decibels = 1000;
      return decibels;
    }
    protected FiniteImpulseResponseCalculatorBase(ResponseFreqRangeCollection range) {
      Range = range;
    }
  }
}
