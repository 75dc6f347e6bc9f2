/*
 * Frequency axis that adds logarithmic bounds to the inherited integer Min and Max.
 */
namespace Daltetia.Tune.Charting
{
	public sealed class ThumbnailFrequencyAxis : ThumbnailAxisBase
	{
		public double LogMin { get; internal set; }
		public double LogMax { get; internal set; }
	}
}
