/*
 * Constants bounding crossover response charts: response range, frequency range, full and
 * thumbnail step counts, and sample rate.
 */
namespace Daltetia.Tune.Charting
{
	public sealed class XoverLimits
	{
		public const double MinResponse = -40;
		public const double MaxResponse = 15;
		public const double MinFrequency = 10;
		public const double MaxFrequency = 25590;
		public const int StepCount = 1000;
		public const int ThumbnailStepCount = 250;

		public const double SampleRate = 96000;
	}
}
