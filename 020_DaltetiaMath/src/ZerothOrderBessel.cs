using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.Math
{
    /// <summary>
    /// Function that implements Zeroth order Bessel Function.
    /// </summary>
    /// <remarks>
    /// Refer to Kaiser++ window function in wiki
    /// </remarks>
    internal sealed class ZerothOrderBessel
    {
        #region Nested type: BesselCalcValues
        internal struct BesselCalcValues
        {
            public readonly ulong Q;
            public readonly double TwoQPower;
            public readonly double Denominator;
            public override String ToString()
            {
                return String.Format("Q:{0}, TwoQPower:{1}, Denominator:{2}", Q, TwoQPower, Denominator);
            }
            public BesselCalcValues(ulong q, double twoQPower, double denominator)
            {
                Q = q;
                TwoQPower = twoQPower;
                Denominator = denominator;
            }
        }
        #endregion

        internal readonly List<BesselCalcValues> _cache;

        /// <summary>
        /// Calculated zoeroth order bessel to X Value.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public double Calc(double x)
        {
            // I0(x) as the truncated series Σ x^(2n) / (4^n·(n!)²). x = 0 gives 1, since
            // Math.Pow(0, 0) is 1.
            return _cache.Sum(i => System.Math.Pow(x, i.TwoQPower) / i.Denominator);
        }

        /// <summary>
        /// Creates a new instance of this class
        /// Calculation are cached in local member for fast access.
        /// Fast access gaurentees better performance with DDFT.
        /// </summary>
        public ZerothOrderBessel(): this(22)
        {
        }

        /// <param name="count">
        /// Total number of relivatnt values in the cache.
        /// </param>
        public ZerothOrderBessel(uint count)
        {
            // Accepted count range is 10..22. The series then has count + 1 terms.
            if (count < 10)
                throw new ArgumentOutOfRangeException("count", ">=10 expected");
            if (count > 22)
                throw new ArgumentOutOfRangeException("count", "<=22 expected");
            Func<UInt64, double> factorial = null;
            // Recursive factorial computed in double so that 21! and 22! keep their magnitude.
            factorial = x => x == 0
                ? 1
                : x * factorial(x - 1);
            var length = count + 1; //need one basebounds + 0 to n indexing
            _cache = new List<BesselCalcValues>();
            for (ulong n = 0; n < length; n += 1)
            {
                var qPower = factorial(n);
                var powerOf4 = System.Math.Pow(4, n);
                var xPower = System.Math.Pow(qPower, 2);
                // Example n = 2: 4²·(2!)² = 16·4 = 64, so that term is x⁴/64.
                var denominator = powerOf4 * xPower;
                var current = new BesselCalcValues(n, 2*n, denominator);
                _cache.Add(current);
            }
        }
    }
}
