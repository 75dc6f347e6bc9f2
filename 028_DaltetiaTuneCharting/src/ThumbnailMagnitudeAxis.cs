/*
 * Magnitude axis with no members beyond the inherited integer range.
 */
namespace Daltetia.Tune.Charting
{
	public sealed class ThumbnailMagnitudeAxis : ThumbnailAxisBase
	{
	}
}
