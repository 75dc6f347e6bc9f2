/*
 * Builds thumbnail chart style settings from integer axis bounds, keeping the frequency bounds
 * both linear and as base-10 logarithms.
 */
using System;

namespace Daltetia.Tune.Charting.Providers
{
    public sealed class ThumbnailChartStylingFeaturesFactory
    {
        public ThumbnailChartStyleInfo Create(
            string name,
            int minFrequency, int maxFrequency, int minMagnitude, int maxMagnitude)
        {
            // For example, 20 and 20000 give LogMin about 1.301 and LogMax about 4.301; a zero
            // bound gives negative infinity and a negative one NaN, since bounds are not checked.
            return new ThumbnailChartStyleInfo(name)
            {
                FrequencyAxis = new ThumbnailFrequencyAxis()
                {
                    LogMax = System.Math.Log10(maxFrequency),
                    LogMin = System.Math.Log10(minFrequency),
                    Min = minFrequency,
                    Max = maxFrequency
                },
                MagnitudeAxis = new ThumbnailMagnitudeAxis()
                {
                    Min = minMagnitude,
                    Max = maxMagnitude
                }
            };
        }
    }
}
