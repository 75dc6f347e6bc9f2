/*
 * Evaluates the modified Bessel function of the first kind, order zero, as a truncated power
 * series. Each term's exponent and denominator are precomputed once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Daltetia.Math
{
	internal sealed class ZerothOrderBessel
	{
		internal readonly List<BesselCalcValues> _cache;
		public double Calc(double x)
		{
			// Sums x^(2q)/(4^q·(q!)²). Calc(0) returns 1 because only the q 0 term, 0^0, is
			// nonzero.
			var length = _cache.Sum(i => System.Math.Pow(x, i.TwoQPower)/i.Denominator);
			return length;
		}
		public ZerothOrderBessel():this(22)
		{

		}
		public ZerothOrderBessel(uint count)
		{
			if (count < 10)
				throw new ArgumentOutOfRangeException("count", ">=10 expected");
			// 22 terms are allowed; factorials are computed in double so 21! and 22! keep their magnitude.
			if (count > 22)
				throw new ArgumentOutOfRangeException("count", "<=22 expected");
			Func<ulong, double> factorial = null;
			factorial = x => x == 0 ? 1 : x * factorial(x - 1);
			// The series keeps count+1 terms, q 0 through count, so the default constructor keeps
			// 23.
			uint p = count + 1;
			_cache = new List<BesselCalcValues>();
			for (ulong q = 0; q < p; q++)
			{
				var d = (double) factorial(q);
				var t = System.Math.Pow(4, (double) q);
				var m = System.Math.Pow(d, 2.0);
				// 4^q·(q!)² equals (2^q·q!)², so each term is (x/2)^(2q)/(q!)². For q 2 the
				// denominator is 16·4 = 64.
				var k = new BesselCalcValues(q, (2.0*q), (t*m));
				_cache.Add(k);		
			}
		}
		internal struct BesselCalcValues
		{
			public readonly ulong Q;
			public readonly double TwoQPower;
			public readonly double Denominator;
			public override string ToString()
			{
				return string.Format("Q:{0}, TwoQPower:{1}, Denominator:{2}", Q, TwoQPower, Denominator);
			}
			public BesselCalcValues(ulong q, double twoQPower, double denominator)
			{
				Q = q;
				TwoQPower = twoQPower;
				Denominator = denominator;
			}
		}
	}
}
