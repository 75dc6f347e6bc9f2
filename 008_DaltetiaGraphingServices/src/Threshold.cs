/*
 * Decides whether a boost is too small to matter. IsBelow is true when |value| < Point (default
 * 0.1), so 0.05 and −0.05 count as below but 0.1 does not.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Graphing.Services {
  [DebuggerDisplay( "Threshold: {_point}" )]
  sealed class Threshold {
    double _point;
    public double Point {
      get => _point;
      set => _point = System.Math.Abs(value);
    }
    public bool IsBelow( double value ) {
      return System.Math.Abs( value ) < _point;
    }

    public Threshold() {
      _point = 0.1;
    }
  }
}
