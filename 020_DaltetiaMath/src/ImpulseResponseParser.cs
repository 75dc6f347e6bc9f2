using System;

namespace Daltetia.Math
{
    /// <summary>
    /// Helper class which helps in finding centre of any FIR impulse response,
    /// as well as resizing while retaining the overall shape. 
    /// </summary>
    internal sealed class ImpulseResponseParser
    {
        /// <summary>
        /// Find maximum value/peek of an FIR impulse response
        /// </summary>
        /// <param name="impulseResponse">Input impulse response</param>
        /// <returns>Location of the impulse response's centre amplitude value</returns>
        public uint FindCenter(double[] impulseResponse)
        {
            // Index of the largest absolute value. The first one wins on ties, and an empty or
            // all-zero array yields 0.
            var len = impulseResponse.Length;
            double peakAmplitude = 0;
            uint indexPeakAmplitude = 0;
            for (uint i = 0; i < len; i += 1)
            {
                var value = System.Math.Abs(impulseResponse[i]);
                if (value > peakAmplitude)
                {
                    peakAmplitude = value;
                    indexPeakAmplitude = i;
                }
            }
            return (indexPeakAmplitude);

        }

        /// <summary>
        /// Resize the impulse response to smaller length while trying to shift its centre to the middle towards as 
        /// much as it can. This method applies outward soft downsampling.
        /// </summary>
        /// <param name="impulseResponse">Input impulse response</param>
        /// <param name="maxLen">Required total length for output impulse response</param>
        /// <param name="centre">Centre of the impulse response</param>
        /// <returns></returns>
        public double[] Resize(double[] impulseResponse, uint maxLen, uint centre)
        {
            // The crop start moves in proportion to centre/len. Example: len 24, maxLen 16, centre
            // 12 gives delta 8 and start 4, keeping elements 4..19.
            var len = impulseResponse.Length;
            if (len > maxLen)
            {
                var delta = len - maxLen;
                var start = (int)(((double)centre / len) * delta);
                var estimate = new double[maxLen];
                Array.Copy(impulseResponse, start, estimate, 0, maxLen);
                return (estimate);
            }
            else
            {
                var estimate = new double[len];
                Array.Copy(impulseResponse, estimate, len);
                // When no crop is needed, the input instance itself is returned, so writes to the
                // result change the input.
                return impulseResponse;
            }
        }
    }
}
