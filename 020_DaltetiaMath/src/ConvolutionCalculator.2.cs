/*
 * Full linear convolution into na+nb slots, so the last slot stays zero. Example: [1,2] convolved
 * with [3,4] gives [3,10,8,0].
 */
namespace Daltetia.Math
{
	internal sealed class ConvolutionCalculator
	{
		public double[] Calc(double[] a, double[] b, int na, int nb)
		{
			var nm = na + nb;
			var v = new double[nm];
			for(int i = na, j = nb - 1, k = 0; k < i; k++)
			{
				for(int l = j; l >= 0; l--)
				{
					double num2 = a[k]*b[l];
					v[k + l] += num2;
				}
			}
			return v;
		}
	}
}
