using System.Linq;

namespace Daltetia.Math
{
    class NormalizedKaiserWindowedSinc : IDspWindowService
    {
        private readonly KaiserWindowedSinc _kaiserWindow;

        /// <summary>
        /// Create windowed sinc of given size and alpha
        /// </summary>
        /// <param name="size">Number of FIR coefficients</param>
        /// <param name="alpha">Kaiser window alpha value</param>
        /// <param name="x">Additional componnet, typically 0.5</param>
        /// <returns>Windowed Sinc values</returns>
        public double[] Create(int size, float alpha, float x)
        {
            // Each call returns a fresh array, so dividing in place leaves the inner cache intact.
            var kaiserValues = _kaiserWindow.Create(size, alpha, x);
            var sum = kaiserValues.Sum();
            // Scaled so the coefficients sum to 1, giving unity DC gain when convolved.
            for (int i = 0; i < size; i++)
            {
                kaiserValues[i] = kaiserValues[i] / sum;
            }
            return kaiserValues;
        }

        public NormalizedKaiserWindowedSinc()
        {
            _kaiserWindow = new KaiserWindowedSinc();
        }
    }
}
