/*
 * Value type for complex numbers with arithmetic operators, modulus, phase and the exponential the
 * Fourier transforms here rely on. Its fields are public and mutable, and each operator returns a
 * new value.
 */
using System;
using System.Diagnostics;
namespace Daltetia.Math
{
	[DebuggerDisplay("{Re}+{Im}i")]
	public struct Complex
	{
		public double Re;
		public double Im;
		public Complex(double real, double imaginary)
		{
			Re = real;
			Im = imaginary;
		}
		public static Complex operator +(Complex c1, Complex c2) => new Complex(c1.Re + c2.Re, c1.Im + c2.Im);
		public static Complex operator -(Complex c1, Complex c2) => new Complex(c1.Re - c2.Re, c1.Im - c2.Im);
		public static Complex operator /(Complex xNum, Complex xDenom)
		{
			// Divides by multiplying with the conjugate over the squared modulus. A zero divisor
			// makes denom 0 and yields NaN or infinite parts. Example: (1+2i)/(1+1i) gives
			// (3+1i)/2 = 1.5+0.5i.
			double denom = xDenom.Re*xDenom.Re + xDenom.Im*xDenom.Im;
			var result = new Complex {
				Re = (xNum.Re*xDenom.Re + xNum.Im*xDenom.Im)/denom,
				Im = (xNum.Im*xDenom.Re - xNum.Re*xDenom.Im)/denom
			};
			return result;
		}
		public static Complex operator /(Complex xNum, int denominator)
		{
			var result = new Complex
			{
				Re = xNum.Re/denominator,
				Im = xNum.Im/denominator
			};
			return result;
		}
		public static Complex operator *(Complex multiplicand, double multiplier)
		{
			var c = new Complex(multiplier * multiplicand.Re, multiplier * multiplicand.Im);
			return c;
		}
		public static Complex operator *(double multiplier, Complex multiplicand)
		{
			var c = new Complex(multiplier * multiplicand.Re, multiplier * multiplicand.Im);
			return c;
		}
		public static Complex operator *(Complex xa, Complex xb)
		{
			var result = new Complex
			{
				Re = xa.Re*xb.Re - xa.Im*xb.Im,
				Im = xa.Re*xb.Im + xa.Im*xb.Re
			};
			return result;
		}
		public double Modulus => System.Math.Sqrt((Re * Re) + (Im * Im));
		public double Phase => System.Math.Atan2(Im, Re);
		/// <summary>
		/// Atan2 returns radians between −π and π, so degrees fall between −180 and 180.
		/// </summary>
		public double PhaseDegrees => (180.0d / System.Math.PI) * System.Math.Atan2(Im, Re);
		public static Complex Exp(Complex value)
		{
			double magnitude = System.Math.Exp(value.Re);
			double real = magnitude * System.Math.Cos(value.Im);
			double imaginary = magnitude * System.Math.Sin(value.Im);
			// Returns e^Re·(cos Im − i·sin Im), which is the conjugate of the usual exponential.
			// Passing +θ·i therefore yields e^(−iθ), and passing −θ·i yields e^(+iθ).
			return new Complex(real, -imaginary);
		}
		public override string ToString()
		{
			// A non-negative real part gets a leading space and a non-negative imaginary part gets
			// a plus sign, e.g. "z= 1+2i".
			return string.Format("z={0}{1}{2}{3}i",
				(System.Math.Sign(Re) >= 0 ? " " : ""), 
				(Re),
				(System.Math.Sign(Im) >= 0 ? "+" : ""), 
				(Im));
		}
	}
}
