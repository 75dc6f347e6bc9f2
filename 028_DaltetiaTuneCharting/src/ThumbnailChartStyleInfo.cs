/*
 * Named thumbnail chart style that pairs a frequency axis with a magnitude axis; only this
 * assembly constructs it or assigns the axes.
 */
using System.Diagnostics;

namespace Daltetia.Tune.Charting
{
	[DebuggerDisplay("{Name,nq}")]
	public sealed class ThumbnailChartStyleInfo
	{
		public string Name { get; }
		public ThumbnailFrequencyAxis FrequencyAxis { get; internal set; }
		public ThumbnailMagnitudeAxis MagnitudeAxis { get; internal set; }

		internal ThumbnailChartStyleInfo(string name)
		{
			Name = name;
		}
	}
}
