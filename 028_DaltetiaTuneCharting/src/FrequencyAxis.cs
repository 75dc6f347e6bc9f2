/*
 * Describes a frequency axis. It adds LogMin and LogMax, a total width sum and separate width sums
 * for major and minor marks, the two mark lists with their first and last marks, and visibility
 * flags to the bounds inherited from AxisBase.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Daltetia.Tune.Charting
{
    /// <summary>
    /// The nq specifier stops the debugger from showing these values in quotes.
    /// </summary>
    [DebuggerDisplay("Log(min, max): ({LogMin,nq}, {LogMax,nq})  WidthSum:{WidthSum,nq} MajorMarksWidthSum:{MajorMarksWidthSum,nq}  MinorMarksWidthSum:{MinorMarksWidthSum,nq}")]
    public sealed class FrequencyAxis : AxisBase
    {
        public double LogMin { get; internal set; }

        public double LogMax { get; internal set; }

        public double MajorMarksWidthSum { get; internal set; }

        public double MinorMarksWidthSum { get; internal set; }

        public double WidthSum { get; internal set; }

        public bool ShowMinorMarks { get; internal set; }

        public bool ShowMajorMarks { get; internal set; }

        public ReadOnlyCollection<FrequencyAxisMarkInfo> MajorMarks { get; internal set; }

        public ReadOnlyCollection<FrequencyAxisMarkInfo> MinorMarks { get; internal set; }

        public FrequencyAxisMarkInfo FirstMark { get; internal set; }

        public FrequencyAxisMarkInfo LastMark { get; internal set; }

        /// <summary>
        /// Both flags start true, so marks are shown until code in this assembly clears them.
        /// </summary>
        public FrequencyAxis()
        {
            ShowMinorMarks = true;
            ShowMajorMarks = true;
        }

    }





}
