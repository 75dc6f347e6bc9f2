/*
 * Named multiples and fractions of π, in radians.
 */
using System;

namespace Daltetia.Math
{
    public static class Constants
    {
        public const double twoπ = 2.0 * System.Math.PI; // or 360◦
        public const double halfπ = System.Math.PI / 2.0; // or 90◦
    }
}
