using System;
using System.Collections.Generic;

namespace Daltetia.Math
{
    public sealed class DoubleEqualityComparer : IEqualityComparer<double>
    {
        private readonly Func<double, double, bool> _equals;

        public bool Equals(double x, double y)
        {
            return _equals(x, y);
        }

        public int GetHashCode(double obj)
        {
            return 0;
        }

        /// <summary>
        /// Absolute tolerance: values match when exactly equal or closer than epsilon.
        /// </summary>
        public DoubleEqualityComparer(double epsilon)
        {
            this._equals = (a, b) =>
            {
                if (a == b)
                    return true;
                return System.Math.Abs(a - b) < epsilon;
            };
        }
        public DoubleEqualityComparer()
        {
            this._equals = (a, b) =>
            {
                if (a == b)
                    return true;
                // Magnitudes are truncated to sbyte before use. 1.5 vs 2.4 gives tolerance 2 and
                // matches; 0.3 vs 0.5 gives tolerance 0 and does not.
                var maxA = (sbyte)System.Math.Abs(a);
                var maxB = (sbyte)System.Math.Abs(b);
                var maxAb = System.Math.Max(maxA, maxB);

                var absAmB = System.Math.Abs(a - b);
                // relative and absolute error methods
                return absAmB < maxAb;
            };
        }
    }
}
