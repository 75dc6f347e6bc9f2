/*
 * Evaluates a cascade of sections at one frequency and converts the modulus of the product to dB,
 * clamped to ±1000. The frequency comes either from a TwoPoleBiquadItem's stored cosines and sines
 * or from an angle in radians. XResponse gives one section's complex response, and Magnitude
 * multiplies these together.
 */
using Daltetia.Math;
using System;

namespace Daltetia.Graphing.Services
{
    using Math = System.Math;

    public sealed class ResponseCalculator
    {
        internal double Magnitude(Biquad[] bqdCoeffBank, TwoPoleBiquadItem pole)
        {
            // Starting at 1 means an empty bank gives 0 dB; because each section multiplies in,
            // their dB values add.
            var hr = new Complex(1, 0);
            for (var i = 0; i < bqdCoeffBank.Length; i++)
            {
                hr *= XResponse(bqdCoeffBank[i], pole);

            }

            var dbresponse = 20 * Math.Log10(hr.Modulus);

            if (dbresponse < -1000f) dbresponse = -1000;
            if (dbresponse > 1000f) dbresponse = 1000; 

            return dbresponse;
        }

        internal double Magnitude(Biquad[] bqdCoeffBank, double w)
        {
            var hr = new Complex(1, 0);
            foreach (var coef in bqdCoeffBank)
            {
                hr *= XResponse(coef, w);
            }

            var dbresponse = 20*Math.Log10(hr.Modulus);

            if (dbresponse < -1000) dbresponse = -1000;
            if (dbresponse > 1000) dbresponse = 1000;

            return dbresponse;
        }

        internal Complex XResponse(Biquad bq, TwoPoleBiquadItem pole)
        {
            var result = new Complex(1, 0);
            var numerator = new Complex(bq.a0, 0);

            // Builds the denominator 1 + b1 e^-jw + b2 e^-2jw and the numerator a0 + a1 e^-jw + a2
            // e^-2jw from the stored trig. For the half-sample-rate point, whose stored values are
            // all 0, the result is just a0.
            result += new Complex(bq.b1*pole.CosW, -bq.b1*pole.SinW);
            numerator += new Complex(bq.a1*pole.CosW, -bq.a1*pole.SinW);
            result += new Complex(bq.b2*pole.Cos2W, -bq.b2*pole.Sin2W);
            numerator += new Complex(bq.a2*pole.Cos2W, -bq.a2*pole.Sin2W);
            var retval = numerator/result;

            return retval;
        }

        internal Complex XResponse(Biquad bq, double w)
        {
            var result = new Complex(1, 0); 
            var numerator = new Complex(bq.a0, 0); 
            var cs = Math.Cos(w); 
            var sn = Math.Sin(w); 
             
            // Above pi the sine is negated, matching TwoPoleBiquadItemFactory; the 2w terms are
            // then derived from the adjusted sine by double-angle identities.
            if (w > Math.PI) 
                sn = -sn; 
             
            var sn2 = 2 * sn * cs; 
            var cs2 = cs * cs - sn * sn; 

            result += new Complex(bq.b1 * cs, -bq.b1 * sn);
            numerator += new Complex(bq.a1 * cs, -bq.a1 * sn);
            result += new Complex(bq.b2 * cs2, -bq.b2 * sn2);
            numerator += new Complex(bq.a2 * cs2, -bq.a2 * sn2);
            var retval = numerator/result;

            return retval;
        }
    }
}
