using System;
using System.Linq;
namespace Daltetia.Math
{
    /// <summary>
    /// Maps the enum to a window service; any other value throws NotSupportedException.
    /// </summary>
    public static class DspWindowedSyncFactory
    {
        public static IDspWindowService Create(WindowedSincType type)
        {
            switch (type)
            {
                case WindowedSincType.Kaiser:
                    return new KaiserWindowedSinc();
                case WindowedSincType.KaiserNormalized:
                    return new NormalizedKaiserWindowedSinc();
                default:
                    throw new NotSupportedException();
            }
        }
    }
    /// <summary>
    /// Frequency domain up sampling, 
    /// fastest and optimal way to upsample a finite FIR using frequency domain zero stuffing
    /// </summary>
    public sealed class FirUpSamplingUsingFreqDomainZeroStuffing
    {
        /// <summary>
        /// 12 taps, Kaiser beta 2.8, cutoff 0.5, and an edge taper of 2% per side.
        /// </summary>
        private const int WinsincLength = 12;
        private const float WinSincKAphla = 2.8f;
        private const double WindowSoftness = 0.02;
        /// <summary>
        /// Estimates the delay from the windowed-sinc length, reduced in proportion to where the
        /// peak sits when the result must be trimmed to maxSize/2.
        /// </summary>
        public int AddedLatency(double[] firCoefficients, uint sampleRateFactor, uint maxSize)
        {
            int wincoLen = firCoefficients.Length + WinsincLength;
            // With 100 coefficients and maxSize 64, the combined length is 112 and the offset is
            // 112-32 = 80.
            long latencyOffset = wincoLen - maxSize/2;
            if (latencyOffset < 0)
                latencyOffset = 0;
            var i = new ImpulseResponseParser();
            var centre = i.FindCenter(firCoefficients);
            var latencyBarrier = (centre*latencyOffset)/wincoLen;
            return (int)(WinsincLength - 2*latencyBarrier);
        }
        public double[] Parse(double[] firCoefficients, uint sampleRateFactor, uint maxSize)
        {
            var originalSize = firCoefficients.Length;
            if (originalSize == 0)
                throw new ArgumentException("Values expected", "firCoefficients");
            if (sampleRateFactor < 2)
                throw new ArgumentOutOfRangeException("sampleRateFactor",
                    "Positive integer greater than or equal to 2 expected");
            
            // An odd-length filter is padded with a trailing zero so that the spectrum has a
            // Nyquist bin at size/2.
            var wasOdd = originalSize%2 != 0;
            if (wasOdd) 
                Array.Resize(ref firCoefficients, originalSize + 1);
            //WinSincType.KaiserNormalized was selected to yield satisfactory nulls around the X axis.
            #region  v2
            //as derived from : http://www.numbertheory.org/classnotes/math255_f09/math255_f09_ch10.pdf
            var winsinc = new NormalizedKaiserWindowedSinc();
            var sinc = winsinc.Create(WinsincLength, WinSincKAphla, 0.5f);
            var convolver = new ConvolutionCalculator();
            //perform a convolution of FIR against win-sinc first. This not only reduces stopband noise but also ensures that we have a filter that passes DC
            //ref - http://www.dsprelated.com/showarticle/384.php
            firCoefficients =  convolver.Calc(firCoefficients, sinc, firCoefficients.Length, sinc.Length);
            #endregion  v2
            var halfSize = maxSize/2;
            // The filter is trimmed around its peak to maxSize/2 taps, then tapered so the cut
            // edges do not ring.
            if (firCoefficients.Length > halfSize)
            {
                var parser = new ImpulseResponseParser();
                var centre = parser.FindCenter(firCoefficients);
                firCoefficients = parser.Resize(firCoefficients, halfSize, centre);
                var w = new AsymmetricWindowFactory();
                // The taper length must match the resized filter, which the check below enforces.
                var windower = w.Create((int) centre, WindowSoftness, (int) halfSize);
                if (firCoefficients.Length != windower.Length)
                    throw new InvalidOperationException();
                for(int i=0; i<firCoefficients.Length; i++)
                    firCoefficients[i] *= windower[i];
            }
            var dft = new DiscreteFourierTransform();
            var angularFreq = dft.Parse(firCoefficients);
			var size = angularFreq.Length;
            // Zero stuffing: the spectrum is stretched to size*factor bins, and the unfilled
            // middle bins stay zero.
            var interpolated = new Complex[size * sampleRateFactor];
			//first {N/2} samples for new significants, preserve the natural end too
			var col = size/2;
			for (int i = 0; i < col; ++i)
                interpolated[i] = angularFreq[i];
			//split the Nyquist bin
			var pivot = angularFreq[size/2]/2;
			interpolated[size/2] = pivot;
			interpolated[sampleRateFactor*size - size/2] = pivot;
            //remaining {N/2} samples for new significants
			var c = size/2+1;
            // The upper half moves to the end of the longer array, so with size 8 and factor 2,
            // bin 5 goes to index 13.
            for (int i = c; i < size; ++i)
			{
                interpolated[i + size*(sampleRateFactor - 1u)] = angularFreq[i];
			}
            var idft = new InverseDiscreteFourierTransform();
            var results = idft.Parse(interpolated);
            // Only real parts are kept; the result is not scaled by the rate factor.
            var outputImpulseResponse = results.Select(r => r.Re).ToArray();
            return outputImpulseResponse;
        }
    }
}
