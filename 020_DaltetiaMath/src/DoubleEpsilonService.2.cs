/*
 * Tests two doubles for closeness, either against a given absolute tolerance or against the larger
 * magnitude of the pair.
 */
using System;
namespace Daltetia.Math
{
    public sealed class DoubleEpsilonService
    {
        public bool NearlyEquals(double a, double b, double epsilon)
        {
            if (a == b)
            {
                return true;
            }

            var diff = System.Math.Abs(a - b);
            return diff < epsilon;
        }
        public bool NearlyEquals(double a, double b)
        {
            if (a == b)
            {
                return true;
            }
            // With this tolerance any two nonzero values of the same sign match, e.g. 1 and 3 (gap
            // 2 < 3). The pairs 0 and 1, or 1 and −1, do not match.
            var epsilon = System.Math.Max(System.Math.Abs(a), System.Math.Abs(b));
            var diff = System.Math.Abs(a - b);
            return diff < epsilon;
        }
    }
}
