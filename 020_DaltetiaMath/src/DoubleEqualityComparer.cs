/*
 * Equality comparer for doubles that treats values within a tolerance as equal, using either a
 * fixed epsilon or, by default, the same magnitude rule as DoubleEpsilonService.
 */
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
            // Values that compare equal within a tolerance can have different bits, so a constant
            // hash keeps every pair in one bucket and leaves each match to Equals.
            return 0;
        }

        public DoubleEqualityComparer(double epsilon)
        {
            this._equals = (a, b) =>
            {
                if (a == b)
                    return true;
                // Example: with epsilon 0.1, 1.0 and 1.05 match, but 1.0 and 1.1 do not.
                return System.Math.Abs(a - b) < epsilon;
            };
        }
        public DoubleEqualityComparer()
        {
            this._equals = (a, b) =>
            {
                if (a == b)
                    return true;
                // The tolerance is the larger magnitude, as in DoubleEpsilonService. 1.5 vs 2.4 and
                // 0.3 vs 0.5 match; 1 vs -1 does not.
                var maxA = System.Math.Abs(a);
                var maxB = System.Math.Abs(b);
                var maxAb = System.Math.Max(maxA, maxB);

                var absAmB = System.Math.Abs(a - b);
                // relative and absolute error methods
                return absAmB < maxAb;
            };
        }
    }
}
