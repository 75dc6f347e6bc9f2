using System;

namespace Daltetia.Math
{
    public sealed class FloatEpsilonService
    {
        /// <summary>
        /// Relative error is measured against the sum of magnitudes, e.g. 100 vs 101 gives 1/201 ≈
        /// 0.005, which matches for epsilon 0.01. Near zero it falls back to absolute error.
        /// </summary>
        public bool NearlyEquals(float a, float b, float epsilon)
        {
            float absA = System.Math.Abs(a);
            float absB = System.Math.Abs(b);
            float diff = System.Math.Abs(a - b);

            if (a == b)
            { // shortcut, handles infinities
                return true;
            }
            if (a == 0 || b == 0 || diff < float.Epsilon)
            {
                // a or b is zero or both are extremely close to it
                // relative error is less meaningful here
                return diff < epsilon;
            }
            // use relative error
            return diff / (absA + absB) < epsilon;
        }

        /// <summary>
        /// float.Epsilon is the smallest positive float, about 1.4e-45, so distinct nonzero normal
        /// values practically never match.
        /// </summary>
        public bool NearlyEquals(float a, float b)
        {
            float absA = System.Math.Abs(a);
            float absB = System.Math.Abs(b);
            float diff = System.Math.Abs(a - b);

            if (a == b)
            { // shortcut, handles infinities
                return true;
            }
            if (a == 0 || b == 0 || diff < float.Epsilon)
            {
                // a or b is zero or both are extremely close to it
                // relative error is less meaningful here
                return diff < float.Epsilon;
            }
            // use relative error
            return diff / (absA + absB) < float.Epsilon;
        }
    }
}
