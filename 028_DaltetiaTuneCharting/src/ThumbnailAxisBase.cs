/*
 * Integer axis range shared by the frequency and magnitude thumbnail axes.
 */
namespace Daltetia.Tune.Charting
{
	public abstract class ThumbnailAxisBase
	{
		public int Min { get; internal set; }
		public int Max { get; internal set; }
	}
}
