/*
 * Holds one second-order section, which ResponseCalculator evaluates as (a0 + a1 z^-1 + a2 z^-2) /
 * (1 + b1 z^-1 + b2 z^-2), so the leading denominator term is fixed at 1. Normalise, Bypass and
 * Mute overwrite the fields of the value they are called on and return a copy of it.
 */
using System;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    public struct Biquad : IEquatable<Biquad>
    {
        public double a0;
        public double a1;
        public double a2;
        public double b1;
        public double b2;

        /// <summary>
        /// Divides every stored term by b0, the leading denominator term of an unnormalised
        /// section, so that term becomes 1; a b0 of 0 gives infinities or NaN.
        /// </summary>
        public Biquad Normalise(double b0)
        {
            a0 /= b0;
            a1 /= b0;
            a2 /= b0;
            b1 /= b0;
            b2 /= b0;

            return this;
        }

        public Biquad Bypass()
        {
            a0 = 1.0f;
            a1 = 0.0f;
            a2 = 0.0f;
            b1 = 0.0f;
            b2 = 0.0f;            

            return this;
        }

        /// <summary>
        /// Gives a unity section scaled by a linear gain: a gain of 6 dB gives a0 = 10^0.3, about
        /// 1.995.
        /// </summary>
        public Biquad Bypass(double gain)
        {
            var gs = Math.Pow(10.0f, gain / 20.0f);
            a0 = gs;
            a1 = 0.0f;
            a2 = 0.0f;
            b1 = 0.0f;
            b2 = 0.0f;

            return this;
        }

        /// <summary>
        /// With every term at zero the response is 0, so the dB magnitude clamps to -1000.
        /// </summary>
        public Biquad Mute()
        {
            a0 = 0.0f;
            a1 = 0.0f;
            a2 = 0.0f;
            b1 = 0.0f;
            b2 = 0.0f;            

            return this;
        }

        public Biquad(double a0, double a1, double a2, double b1, double b2)
        {
            this.a0 = a0;
            this.a1 = a1;
            this.a2 = a2;
            this.b1 = b1;
            this.b2 = b2;
        }

        /// <summary>
        /// Compares the fields exactly; BiquadComparer compares them through a
        /// DoubleEqualityComparer instead.
        /// </summary>
        public bool Equals(Biquad other)
        {
            return a0.Equals(other.a0) && a1.Equals(other.a1) && a2.Equals(other.a2) && b1.Equals(other.b1) && b2.Equals(other.b2);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            return obj is Biquad && Equals((Biquad)obj);
        }

        public override int GetHashCode()
        {
            var hashCode = 17;
            hashCode = hashCode * 23 + base.GetHashCode();

            return hashCode;
        }

        public override string ToString()
        {
            return string.Format("a0: {0:F7}   a1: {1:F7}   a2: {2:F7}   b1: {3:F7}   b2: {4:F7}", a0, a1, a2, b1, b2);
        }
    }
}
