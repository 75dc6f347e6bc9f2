/*
 * Applies a minor-axes rule to a chart style, using a minimum x value and a point mapping.
 */
using Daltetia.Diagnostics;
using Daltetia.Math;
using Daltetia.Xml;
using System;
using System.Windows;

namespace Daltetia.Tune.Charting
{
    internal interface IShowMinorAxesPolicy
    {
        void Apply(ChartStyleInfo style, double xmin, Func<Point, Point> normalize);
    }

}
