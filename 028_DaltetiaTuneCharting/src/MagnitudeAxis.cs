/*
 * Describes a magnitude axis in the same layout as FrequencyAxis, but with height sums in place of
 * width sums and MagnitudeAxisMarkInfo lists. It has no log range.
 */
using System.Collections.ObjectModel;

namespace Daltetia.Tune.Charting
{
    public sealed class MagnitudeAxis : AxisBase
    {
        public double MajorMarksHeightSum { get; internal set; }

        public double MinorMarksHeightSum { get; internal set; }

        public double HeightSum { get; internal set; }

        public bool ShowMinorMarks { get; internal set; }

        public bool ShowMajorMarks { get; internal set; }

        public ReadOnlyCollection<MagnitudeAxisMarkInfo> MajorMarks { get; internal set; }

        /// <summary>
        /// This setter is public, unlike the others here, so code outside the assembly can replace
        /// the minor mark list.
        /// </summary>
        public ReadOnlyCollection<MagnitudeAxisMarkInfo> MinorMarks { get; set; }

        public MagnitudeAxisMarkInfo FirstMark { get; internal set; }

        public MagnitudeAxisMarkInfo LastMark { get; internal set; }

        public MagnitudeAxis()
        {
            ShowMinorMarks = true;
            ShowMajorMarks = true;
        }
    }
}
