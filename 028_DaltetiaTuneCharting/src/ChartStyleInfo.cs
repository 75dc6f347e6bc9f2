/*
 * Names a chart style and holds its frequency and magnitude axes, which only code in the same
 * assembly can create or set.
 */
using System.Diagnostics;

namespace Daltetia.Tune.Charting
{
    [DebuggerDisplay("{Name,nq}")]
    public sealed class ChartStyleInfo
    {
        public string Name { get; }

        public FrequencyAxis FrequencyAxis { get; internal set; }

        public MagnitudeAxis MagnitudeAxis { get; internal set; }

        internal ChartStyleInfo(string name)
        {
            Name = name;
        }
    }
}
