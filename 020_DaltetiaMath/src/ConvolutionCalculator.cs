/*
 * Computes the full linear convolution of two sequences by direct multiply-and-add.
 */
namespace Daltetia.Math
{
    // http://www.codeproject.com/Articles/159450/fasttransforms-Net-framework-Fast-Fourier-Discrete?rp=/KB/recipes/fasttransforms_net.aspx
    internal sealed class ConvolutionCalculator
    {
        public double[] Calc(double[] a, double[] b, int na, int nb)
        {
            // The result has na+nb entries, but the highest index written is na+nb−2, so the last
            // entry stays 0; e.g. [1,2] with [1,1] gives [1,3,2,0].
            double[] c = new double[na + nb];
            int ia, ib;

            for (ia = 0; ia < na; ia++)
            {
                for (ib = nb - 1; ib >= 0; ib--)
                {
                    double z = a[ia] * b[ib];
                    c[ia + ib] += z;
                }
            }
            return (c);
        }

    }
}
