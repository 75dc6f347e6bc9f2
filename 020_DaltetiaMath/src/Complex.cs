/*
 * Value type for complex numbers, with arithmetic operators, polar readings and an exponential
 * that the Fourier transform classes build their rotation factors from. All operations return new
 * values and never change their operands.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Math
{
    /// <summary>
    /// Complex class based on source code from:
    /// http://www.codeproject.com/Articles/18697/C-NET-Complex-Number-Class
    /// 
    /// And advice from MSDN:
    /// http://msdn.microsoft.com/en-gb/library/system.numerics.complex.aspx
    /// 
    /// And http://mathworld.wolfram.com/ComplexNumber.html
    /// </summary>
    [DebuggerDisplay("{Re}+{Im}i")]    
    public struct Complex
    {        
        /// <summary>
        /// Component of real number
        /// </summary>
        public double Re;

        /// <summary>
        /// Component of imaginary number
        /// </summary>
        public double Im;

        public Complex(double real, double imaginary)
        {
            this.Re = real;
            this.Im = imaginary;
        }

        #region arithmetric operators
        public static Complex operator +(Complex c1, Complex c2)
        {
            return new Complex(c1.Re + c2.Re, c1.Im + c2.Im);
        }
        public static Complex operator -(Complex c1, Complex c2)
        {
            return new Complex(c1.Re - c2.Re, c1.Im - c2.Im);
        }
        public static Complex operator /(Complex xNum, Complex xDenom)
        {
            Complex result = new Complex();

            // This is the squared modulus of the divisor, so numerator times conjugate over it
            // gives the quotient; a zero divisor yields infinities or NaN, not an exception.
            double denom = xDenom.Re * xDenom.Re + xDenom.Im * xDenom.Im;
            result.Re = (xNum.Re * xDenom.Re + xNum.Im * xDenom.Im) / denom;
            result.Im = (xNum.Im * xDenom.Re - xNum.Re * xDenom.Im) / denom;
        
            return result;
        }
        public static Complex operator /(Complex xNum, int denominator)
        {
            Complex result = new Complex();
        

            // Integer division of each part, used by the inverse transform to scale by N.
            result.Re = xNum.Re / denominator;
            result.Im = xNum.Im / denominator;

            return result;
        }
        #region multiplication operator
        public static Complex operator *(Complex multiplicand, double multiplier)
        {
            return new Complex(multiplier * multiplicand.Re, multiplier * multiplicand.Im);
        }
        public static Complex operator *(double multiplier, Complex multiplicand)
        {
            return new Complex(multiplier * multiplicand.Re, multiplier * multiplicand.Im);
        }
        public static Complex operator *(Complex xa, Complex xb)
        {
            Complex result = new Complex();

            // Example: (1+2i)(3+4i) gives 3−8 = −5 real and 4+6 = 10 imaginary.
            result.Re = xa.Re * xb.Re - xa.Im * xb.Im;
            result.Im = xa.Re * xb.Im + xa.Im * xb.Re;

            return result;
        }
        #endregion
        #endregion
        public double Modulus
        {
            get
            {
                // A plain sum of squares, so parts near double's limits can overflow before the
                // square root.
                double temp = Re * Re + Im * Im;

                return System.Math.Sqrt(temp);
            }
        }
        public double Phase
        {
            get
            {
                // Atan2 gives an angle in radians between −π and π, measured from the positive
                // real axis.
                return System.Math.Atan2(Im, Re);
            }
        }
        public double PhaseDegrees
        {
            get
            {
                // Example: a phase of π/2 gives 90.
                return Phase * (180 / System.Math.PI);
            }
        }
        public static Complex Exp(Complex value)
        {
            var ex = System.Math.Exp(value.Re);
            var re = ex * System.Math.Cos(value.Im);
            var im = ex * System.Math.Sin(value.Im);
            // The imaginary part is negated, so the result is e^Re·(cos Im − i·sin Im); both
            // transforms depend on this sign when they choose their rotation direction.
            return new Complex(re, -im);
        }
        /// <summary>
        /// Pretty print our complex number
        /// </summary>
        /// <returns>human readable format of our complex number</returns>
        override public string ToString()
        {
            // A space stands in for the sign of a non-negative real part, and "+" is inserted
            // before a non-negative imaginary part, e.g. (1.5, −2) prints "z= 1.5-2i".
            return String.Format("z={0}{1}{2}{3}i", System.Math.Sign(Re) >= 0 ? " " : "", Re, System.Math.Sign(Im) >= 0 ? "+" : "", Im);
        }
    }
}
