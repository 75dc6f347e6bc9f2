using System;
using System.Linq;

namespace Daltetia.Math
{
    /// <summary>
    /// Raises the sample rate of FIR coefficients. The DFT spectrum is padded with zero bins
    /// between its positive and negative halves, then inverted. The output length is the working
    /// length times sampleRateFactor.
    /// </summary>
    public sealed class FirUpSamplingUsingFreqDomainZeroStuffing
    {
        const int WinsincLength = 12;
        const float WinSincKAphla = 2.8f;
        const double WindowSoftness = 0.02;

        /// <summary>
        /// Compute added latency in samples for outut for this operation.
        /// </summary>
        /// <param name="firCoefficients">FIR coefficinets</param>
        /// <param name="sampleRateFactor"> UP sampling ratio</param>
        /// <param name="maxSize">Maxamimum desired length for output FIR impulse response. This should be multiple of 2 exponential </param>
        /// <returns></returns>
        public int AddedLatency(double[] firCoefficients, uint sampleRateFactor, uint maxSize)
        {
            // Convolution with the 12-point window lengthens the response by 12. Example: 20
            // coefficients, maxSize 32 gives winsincLength 32 and vector 32 - 16 = 16.
            int winsincLength = firCoefficients.Length + WinsincLength;
            var windSoftnessVector = winsincLength - maxSize/2;
            if (windSoftnessVector < 0) windSoftnessVector = 0;
            var parser = new ImpulseResponseParser();
            // The peak is taken on the unconvolved input. Peak at 5 gives 5·16/32 = 2, so latency
            // is 12 - 2·2 = 8.
            var asmmetryMultiplier = (long)(parser.FindCenter(firCoefficients) * windSoftnessVector) / winsincLength;
            var addedLatency = (WinsincLength - 2*asmmetryMultiplier);
            return (int)(addedLatency);
        }
        /// <summary>
        /// Up sample using frequency domain zero stuffing.
        /// </summary>
        /// <param name="firCoefficients">FIR coefficinets</param>
        /// <param name="sampleRateFactor"> UP sampling ratio</param>
        /// <param name="maxSize">Maxamimum desired length for output FIR impulse response. This should be multiple of 2 exponential </param>
        /// <returns>FIR coefficinets upsampled</returns>
        public double[] Parse(double[] firCoefficients, uint sampleRateFactor, uint maxSize)
        {
            // Example: 11 coefficients are padded to 12 and convolved to 24. With maxSize 64
            // (limit 32) there is no crop, and factor 2 yields 48 output values.
            var inValues = firCoefficients.Length;
            if (inValues == 0)
                throw new ArgumentException("Values expected", "firCoefficients");
            if (sampleRateFactor < 2)
                throw new ArgumentOutOfRangeException("sampleRateFactor", "Positive integer greater than or equal to 2 expected");

            //Convert coefficient count to even if odd to perform convolution
            if (inValues % 2 != 0)
            {
                // Array.Resize assigns a new array to the parameter, so the caller's array is left
                // unchanged. The padding value is zero.
                Array.Resize(ref firCoefficients, inValues + 1);
            }

            var kaiser = new NormalizedKaiserWindowedSinc();
            // Window sums to 1, so the convolution keeps the DC gain of the input.
            var window = kaiser.Create(WinsincLength, WinSincKAphla, 0.5f);
            //Convolve winsinc over the top of the freq response of LPF1 to reduce ringing.
            var convCalc = new ConvolutionCalculator();
            firCoefficients = convCalc.Calc(firCoefficients, window, firCoefficients.Length, window.Length);

            var maxValues = maxSize / 2;
            //If conovulted values is grater than maximum required size
            //Resize the array and apply outward soft downsampling.
            if (firCoefficients.Length > maxValues)
            {
                var parser = new ImpulseResponseParser();
                var center = parser.FindCenter(firCoefficients);
                // Crops to maxSize/2 around the peak. The asymmetric Hamming tail then softens the
                // cut ends.
                firCoefficients = parser.Resize(firCoefficients, maxValues, center);
                //used to generate Ashymmetric hamming window to apply on resized values.
                var windowFactory = new AsymmetricWindowFactory();
                var tail = windowFactory.Create((int)center, WindowSoftness,(int)maxValues);
                if (firCoefficients.Length != tail.Length)
                    throw new InvalidOperationException();
                for (int i = 0; i < firCoefficients.Length; i++)
                {
                    firCoefficients[i] = firCoefficients[i] * tail[i];
                }
            }

            var freqAnalyser = new DiscreteFourierTransform();
            var freqValues = freqAnalyser.Parse(firCoefficients);
            var inLen = freqValues.Length;
            var upSampled = new Complex[inLen * sampleRateFactor];

            // Bins below Nyquist keep their positions. Everything between them and the upper half
            // stays zero, which is the stuffing.
            for (int i = 0; i < (inLen / 2); i++)
            {
                upSampled[i] = freqValues[i];
            }

            //For performing maximum DFT we need to make sure the frequency domation amplitude at rquired
            //Nyquist amplitude is same or lower than original.
            upSampled[freqValues.Length / 2] = freqValues[freqValues.Length / 2] / 2;
            // The halved Nyquist bin is placed at both band edges, so the spectrum stays
            // conjugate-symmetric and the inverse is real up to rounding.
            upSampled[(sampleRateFactor * inLen) - (freqValues.Length / 2)] = upSampled[freqValues.Length / 2];


            for (int i = (inLen / 2) + 1; i < inLen; i += 1)
            {
                // Upper (negative-frequency) bins move up by inLen·(factor - 1), keeping their
                // distance from the end of the array.
                upSampled[i + inLen * (sampleRateFactor - 1)] = freqValues[i];
            }

            var timeDomainSeries = new InverseDiscreteFourierTransform();
            // The inverse divides by the longer length, so coinciding samples come out scaled by
            // 1/sampleRateFactor.
            var estimatedUpSampledFirCoefficnets = timeDomainSeries.Parse(upSampled);

            var estimatedUpSampledFirCoeffValues = estimatedUpSampledFirCoefficnets.Select(c => c.Re).ToArray();

            return estimatedUpSampledFirCoeffValues;
        }
    }
}
