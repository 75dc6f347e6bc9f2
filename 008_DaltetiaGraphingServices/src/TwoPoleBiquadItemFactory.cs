/*
 * Precomputes the per-frequency trig terms used for response evaluation. The angle is
 * 2π·freq/sampleRate; the sine is negated at or above π, and the double-angle terms come from
 * identities. At 48000 and 12000, the angle is π/2, giving sin 1, cos 0, 2·sin·cos 0 and cos² −
 * sin² −1.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Graphing.Services {
  [DebuggerDisplay( "F: {NormalizeFrequency,nq}" )]
  sealed class TwoPoleBiquadItemFactory {
    public double NormalizeFrequency { get; }
    public TwoPoleBiquadItem Create(double freq) {
      var angle = NormalizeFrequency * freq;
      var sin = angle < System.Math.PI ? System.Math.Sin(angle) : -System.Math.Sin(angle);
      var cos = System.Math.Cos(angle);
      var sinTimesCos = 2.0 * sin * cos;
      var powCosSubSin = cos * cos - sin * sin;
      return new TwoPoleBiquadItem( cos, powCosSubSin, sin, sinTimesCos, freq, System.Math.Log10( freq ) );
    }
    public TwoPoleBiquadItemFactory(double sampleRate) {
      NormalizeFrequency = 2 * System.Math.PI / sampleRate;
    }
  }
}
