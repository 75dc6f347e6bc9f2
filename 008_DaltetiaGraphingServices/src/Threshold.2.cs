/*
 * Decides whether a gain is too small to act on by comparing magnitudes. With the default of 0.1,
 * both 0.05 and -0.05 are below but 0.1 is not. Point stores the absolute value it is given.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    [DebuggerDisplay("Threshold: {_point}")]
    internal sealed class Threshold
    {
        double _point;

        public double Point
        {
            get
            {
                return _point;
            }

            set
            {
                _point = Math.Abs(value);
            }
        }

        public Threshold()
        {
            _point = 0.1;
        }

        public bool IsBelow(double value)
        {
            return Math.Abs(value) < _point;
        }
    }
}
