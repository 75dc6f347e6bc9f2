/*
 * Turns minor magnitude marks on only when the marks at positions 1 and 2, passed through
 * normalize, end up more than 13 apart in Y. First throws if either mark is missing.
 */
using System.Linq;
using System.Windows;

namespace Daltetia.Tune.Charting
{
    internal sealed class EqShowMinorAxesPolicy : IShowMinorAxesPolicy
    {
        public void Apply(ChartStyleInfo style, double xmin, System.Func<Point, Point> normalize)
        {
            var top = style.MagnitudeAxis.MinorMarks.First(i => i.Position == 1);
            var t = normalize(new Point(xmin, top.Position));
            var bottomMark = style.MagnitudeAxis.MinorMarks.First(i => i.Position == 2);
            var b = normalize(new Point(xmin, bottomMark.Position));

            var diff = t.Y - b.Y;

            style.MagnitudeAxis.ShowMinorMarks = diff > 13;
        }
    }
}
