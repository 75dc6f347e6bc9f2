/*
 * Evaluates a cascade of biquads at one frequency. Each section gives (a0 + a1·z^-1 + a2·z^-2)/(1
 * + b1·z^-1 + b2·z^-2) with z^-1 = cos w − j·sin w. The sections are multiplied together and the
 * modulus is returned in dB, clamped to ±1000. One overload reads precomputed trig terms from a
 * pole item; the other computes them from w.
 */
using System;
using Daltetia.Math;

namespace Daltetia.Graphing.Services {
  public sealed class ResponseCalculator {
    internal double Magnitude( Biquad[] bqdCoeffBank, TwoPoleBiquadItem pole ) {
      // Starting at 1 means an empty bank gives 0 dB, and so does a bank holding only unity
      // biquads.
      var response = new Complex( 1, 0 );
      for ( var i = 0; i < bqdCoeffBank.Length; i++ ) {
        response *= XResponse( bqdCoeffBank[i], pole );
      }
      // A muted section makes the modulus 0, which lands on the −1000 floor.
      var resultInDb = 20.0 * System.Math.Log10( response.Modulus);
      if (resultInDb < -1000)
      resultInDb = -1000;
      if (resultInDb > 1000)
        resultInDb = 1000;
      return resultInDb;
    }

    internal double Magnitude( Biquad[] bqdCoeffBank, double w ) {
      var response = new Complex( 1, 0 );
      foreach ( var bq in bqdCoeffBank) {
        response *= XResponse( bq, w );
      }
      var resultInDb = 20.0 * System.Math.Log10( response.Modulus);
      if (resultInDb < -1000)
      resultInDb = -1000;
      if (resultInDb > 1000)
        resultInDb = 1000;
      return resultInDb;
    }
    internal Complex XResponse( Biquad bq, TwoPoleBiquadItem pole ) {
      var realT = new Complex( 1, 0 );
      var castA = new Complex( bq.a0, 0 );
      realT += new Complex( bq.b1 * pole.CosW, -bq.b1 * pole.SinW );
      var realT1 = castA + new Complex( bq.a1 * pole.CosW, -bq.a1 * pole.SinW );
      realT += new Complex( bq.b2 * pole.Cos2W, -bq.b2 * pole.Sin2W );
      return ( realT1 + new Complex( bq.a2 * pole.Cos2W, -bq.a2 * pole.Sin2W ) ) / realT;
    }
    internal Complex XResponse(Biquad bq, double w) {
      var realT = new Complex(1, 0);
      var castA = new Complex(bq.a0, 0 );
      var cosW = System.Math.Cos(w);
      var sinW = System.Math.Sin(w);
      // This applies the same sine sign flip that TwoPoleBiquadItemFactory applies above π.
      if ( w > System.Math.PI )
        sinW = -sinW;
      // The double-angle identities give sin 2w = 2·sin·cos and cos 2w = cos² − sin², so z^-2
      // needs no further trig calls.
      var twosincos = 2.0 * sinW * cosW;
      var pow1 = cosW * cosW - sinW * sinW;
      realT += new Complex(bq.b1 * cosW, -bq.b1 * sinW);
      var realT1 = castA + new Complex(bq.a1 * cosW, -bq.a1 * sinW);
      realT += new Complex(bq.b2 * pow1, -bq.b2 * twosincos);
      return (realT1 + new Complex(bq.a2 * pow1, -bq.a2 * twosincos)) / realT;
    }
  }
}
