/*
 * Builds thumbnail chart styling from whole-number axis limits. The frequency axis stores its
 * limits together with their base-10 logarithms, and the magnitude axis stores its limits
 * unchanged.
 */
using System;

namespace Daltetia.Tune.Charting.Providers
{
    public sealed class ThumbnailChartStylingFeaturesFactory
    {
        public ThumbnailChartStyleInfo Create(string name, int minFrequency, int maxFrequency, int minMagnitude, int maxMagnitude)
        {
            // For example, limits of 20 and 20000 give a LogMin of about 1.301 and a LogMax of
            // about 4.301; both frequencies must be positive for the logarithms to be finite.
            return new ThumbnailChartStyleInfo(name)
            {
                FrequencyAxis = new ThumbnailFrequencyAxis
                {
                    LogMax = Math.Log10(maxFrequency),
                    LogMin = Math.Log10(minFrequency),
                    Min = minFrequency,
                    Max = maxFrequency
                },
                MagnitudeAxis = new ThumbnailMagnitudeAxis
                {
                    Min = minMagnitude,
                    Max = maxMagnitude
                }
            };
        }
    }
}
