/*
 * Equality comparer for doubles whose rule, either an absolute tolerance or a larger-magnitude
 * tolerance, is fixed by the constructor used and stored as a delegate.
 */
using System;
using System.Collections.Generic;
namespace Daltetia.Math
{
    /// <summary>
    /// Uses the same equality rules as DoubleEpsilonService. Every value hashes alike, so hashed
    /// collections group values that count as equal.
    /// </summary>
    public sealed class DoubleEqualityComparer : IEqualityComparer<double>
    {
        private readonly Func<double, double, bool> _equals;
        public bool Equals(double x, double y) => _equals.Invoke(x, y);
        /// <summary>
        /// With a constant hash, each hashed lookup compares against every stored key.
        /// </summary>
        public int GetHashCode(double obj) => 0;
        public DoubleEqualityComparer(double epsilon)
        {
            _equals = (a, b) =>
            {
                if (a == b)
                {
                    return true;
                }
                double diff = System.Math.Abs(a - b);
                return diff < epsilon;
            };
        }
        public DoubleEqualityComparer()
        {
            _equals = (a, b) =>
            {
                if (a == b)
                {
                    return true;
                }
                // As in the second NearlyEquals overload, this matches any two nonzero values of
                // the same sign, e.g. 2 and 5 (gap 3 < 5).
                var epsilon = System.Math.Max(System.Math.Abs(a), System.Math.Abs(b));
                var diff = System.Math.Abs(a - b);
                return diff < epsilon;
            };
        }
    }
}
