/*
 * Fixed equalizer bounds: response -15 to 15, frequency 10 to 20000, step counts for full and
 * thumbnail curves, and a sample rate.
 */
namespace Daltetia.Tune.Charting
{
    public sealed class EqLimits
    {
        public const double MinResponse = -15;

        public const double MaxResponse = 15;

        public const double MinFrequency = 10;

        public const double MaxFrequency = 20000;

        public const int StepCount = 800;

        public const int ThumbnailStepCount = 200;

        public const double SampleRate = 96000d;
    }
}
