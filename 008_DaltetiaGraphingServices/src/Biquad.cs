/*
 * Holds one second-order section: numerator a0, a1, a2 and denominator b1, b2, with an implied
 * leading denominator term of 1, as ResponseCalculator evaluates it. The helper methods change the
 * struct itself and return a copy. Called on an array element they update that element; called on
 * a copy they leave the original unchanged.
 */
using System;

namespace Daltetia.Graphing.Services {
  public struct Biquad : IEquatable<Biquad> {
    public double a0;
    public double a1;
    public double a2;
    public double b1;
    public double b2;
    public Biquad( double a0, double a1, double a2, double b1, double b2 ) {
      this.a0 = a0;
      this.a1 = a1;
      this.a2 = a2;
      this.b1 = b1;
      this.b2 = b2;
    }
    /// <summary>
    /// Dividing by b0 turns a denominator of b0 + b1·z^-1 + b2·z^-2 into the implied-1 form.
    /// </summary>
    public Biquad Normalise( double b0 ) {
      a0 /= b0;
      a1 /= b0;
      a2 /= b0;
      
      b1 /= b0;
      b2 /= b0;

      return this;
    }
    public Biquad Bypass() {
      a0 = 1;
      a1 = 0;
      a2 = 0;
      
      b1 = 0;
      b2 = 0;

      return this;
    }
    public Biquad Bypass( double gain ) {
      // Converts dB to linear amplitude: 6 dB gives about 1.995 and 0 dB gives 1.
      a0 = System.Math.Pow(10.0, gain / 20.0);
      a1 = 0;
      a2 = 0;

      b1 = 0;
      b2 = 0;

      return this;
    }
    /// <summary>
    /// An all-zero numerator gives a zero response, which ResponseCalculator reports as its −1000
    /// dB floor.
    /// </summary>
    public Biquad Mute() {
      a0 = 0;
      a1 = 0;
      a2 = 0;

      b1 = 0;
      b2 = 0;

      return this;
    }
    /// <summary>
    /// Uses exact double comparison; BiquadComparer provides the tolerant version.
    /// </summary>
    public bool Equals( Biquad other ) {
      return a0.Equals( other.a0 ) && a1.Equals( other.a1 ) && a2.Equals( other.a2 ) && b1.Equals( other.b1 ) && b2.Equals( other.b2 );
    }
    public override bool Equals(object obj) {
      if ( ReferenceEquals( null, obj ) )
        return false;
      return obj is Biquad && Equals((Biquad)obj);
    }
    public override int GetHashCode() {
      unchecked {
        return (17 * 23) + base.GetHashCode();
      }
    }
    public override string ToString() {
      return string.Format( "a0: {0:F7}   a1: {1:F7}   a2: {2:F7}   b1: {3:F7}   b2: {4:F7}",a0, a1, a2, b1, b2);
    }
  }
}
