/*
 * Builds a Kaiser-Bessel window by dividing the zeroth-order Bessel value at each point by its
 * value at beta, so the centre point is 1.
 */
using System;

namespace Daltetia.Math
{
    public sealed class KaiserBesselWindowBuilder
    {
        readonly ZerothOrderBessel _bessel;

        public KaiserBesselWindowBuilder()
        {
            _bessel = new ZerothOrderBessel();
        }

        /// <summary>
        /// Kaiser-Bessel window function.
        /// </summary>
        /// <param name="n">window length</param>
        /// <param name="beta">beta parameter</param>
        /// <returns>Kaiser-Bessel window array</returns>
        public double[] Create(int n, double beta)
        {
            if (n < 2)
                throw new ArgumentOutOfRangeException("n", "n >= 1 expected");

            var denominator = _bessel.Calc(beta);

            var lengths = new double[n];
            double length = (n - 1) / 2.0;
            for (int i = 0; i < n; i++)
            {
                // The offset from the centre is scaled to −1..1; e.g. n=3 gives length 1, so the
                // ends get I0(0)/I0(beta) = 1/I0(beta) and the middle gets 1.
                var div = 1 - System.Math.Pow((i - length) / length, 2);
                var calc = _bessel.Calc(beta * System.Math.Sqrt(div));
                lengths[i] = calc / (denominator);
            }
            return lengths;
        }
    }
}
