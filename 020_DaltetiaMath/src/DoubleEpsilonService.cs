/*
 * Compares doubles either against a fixed tolerance or against a tolerance equal to the larger
 * magnitude of the two.
 */
using System;

namespace Daltetia.Math
{
    public sealed class DoubleEpsilonService
    {
        public bool NearlyEquals(double a, double b, double epsilon)
        {
            if (a == b)
                return true;
            // Strictly less than, so a difference exactly equal to epsilon is unequal.
            return System.Math.Abs(a - b) < epsilon;
        }
        public bool NearlyEquals(double a, double b)
        {
            if (a == b)
                return true;
            var maxA = System.Math.Abs(a);
            var maxB = System.Math.Abs(b);
            var maxAb = System.Math.Max(maxA, maxB);

            // Example: 2 and 3 differ by 1, which is below 3, so they count as equal; 1 and −1
            // differ by 2, which is not below 1.
            var absAmB = System.Math.Abs(a - b);
            // relative and absolute error methods
            return absAmB < maxAb;
        }
    }
}
