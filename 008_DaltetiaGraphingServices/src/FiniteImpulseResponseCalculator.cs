/*
 * Evaluates an FIR filter's complex response at Range.Steps log-spaced frequencies. It then hands
 * the array to the base class for clamped dB conversion.
 */
using System;
using Daltetia.Math;

namespace Daltetia.Graphing.Services {
  public sealed class FiniteImpulseResponseCalculator : FiniteImpulseResponseCalculatorBase {
    public double[] Calc(double[] firCoeffs,double startFreq=20) {
      // This is the ratio between neighbouring frequencies. StartFrequency 20, EndFrequency 20000
      // and Steps 4 give 10, so the points are 20, 200, 2000, 20000. The walk itself begins at
      // startFreq, not at StartFrequency.
      var ratio = System.Math.Pow((Range.EndFrequency/(double) Range.StartFrequency), 1.0 / ( Range.Steps - 1 ));
      var frequency = startFreq;
      var c = new Complex[Range.Steps];
      for (var j = 0; j < Range.Steps; j++) {
        var w = System.Math.PI * frequency / Range.SampleRate;
        var sum = new Complex();
        for (var i = 0; i < firCoeffs.Length; i++) {
          var complex1 = new Complex(firCoeffs[i], 0);
          var angle = i * w;
          // This is e^(−j·i·w), so the loop forms Σ h[i]·e^(−j·i·w).
          var complex2 = new Complex(System.Math.Cos(angle), -System.Math.Sin(angle));
          sum += complex1 * complex2;
        }
        c[j] = sum;
        frequency *= ratio;
      }
      return Calc( c );
    }
    public FiniteImpulseResponseCalculator( ResponseFreqRangeCollection range ) : base( range ) {
    }
  }
}
