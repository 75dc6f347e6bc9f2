/*
 * Compares floats with a relative test, the gap divided by the sum of magnitudes. It falls back to
 * the absolute gap when either value is zero.
 */
using System;
namespace Daltetia.Math
{
    public sealed class FloatEpsilonService
    {
        public bool NearlyEquals(float a, float b, float epsilon)
        {
            var absA = System.Math.Abs(a);
            var absB = System.Math.Abs(b);
            var diff = System.Math.Abs(a - b);
            if (a == b)
            {
                return true;
            }
            if (a == 0 || b == 0 || diff < float.Epsilon)
            {
                return diff < epsilon;
            }
            // Example: 100 and 101 with epsilon 0.01 give 1/201 ≈ 0.005, so they match.
            return diff / (absA + absB) < epsilon;
        }
        public bool NearlyEquals(float a, float b)
        {
            var absA = System.Math.Abs(a);
            var absB = System.Math.Abs(b);
            var diff = System.Math.Abs(a - b);
            if (a == b)
            {
                return true;
            }
            if (a == 0 || b == 0 || diff < float.Epsilon)
            {
                // float.Epsilon is the smallest positive float, so this overload accepts little
                // beyond exact equality.
                return diff < float.Epsilon;
            }
            return diff / (absA + absB) < float.Epsilon;
        }
    }
}
