using System.Linq;
using System.Windows;

namespace Daltetia.Tune.Charting
{
    /// <inheritdoc />
    internal sealed class XoverShowMinorAxesPolicy : IShowMinorAxesPolicy
    {
        /// <inheritdoc />
        public void Apply(ChartStyleInfo style,
                          double         xmin,
                          System.Func<Point, Point> normalize)
        {
            // Both minor marks at positions 2 and 4 must exist; First throws if either is missing.
            // Only their Y offsets matter, so xmin just keeps the points on the chart.
            var                      pp2 = style.MagnitudeAxis.MinorMarks.First(i => i.Position == 2);
            Point                    pp2l = normalize(new Point(xmin, pp2.Position));                            // get y offset
            MagnitudeAxisMarkInfo    pp4 = style.MagnitudeAxis.MinorMarks.First(i => i.Position == 4);
            Point                    pp4l = normalize(new Point(xmin, pp4.Position));                            // get y offset
            // Screen Y grows downward, so the mark at 2 sits lower and this gap is positive while
            // the axis is upright.
            double                   ypixelMinorPP2PP4 = pp2l.Y - pp4l.Y;

            // we don't show minor marks if we don't have more than 15 pixels between them.
            style.MagnitudeAxis.ShowMinorMarks = ypixelMinorPP2PP4 > 15 ? true : false;
        }
    }
}
