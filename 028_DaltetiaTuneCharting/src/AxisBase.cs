/*
 * Holds the value range and size limits shared by the chart axes; every setter is internal, so
 * only this assembly assigns them.
 */
namespace Daltetia.Tune.Charting
{
    public abstract class AxisBase
    {
        public int Min { get; internal set; }
        public int Max { get; internal set; }
        public double MaxHeight { get; internal set; }
        public double MinHeight { get; internal set; }
        public double MaxWidth { get; internal set; }
        public double MinWidth { get; internal set; }

    }
}
