/*
 * Supplies colors for output EQ chart curves: one solid brush for the sigma line, plus color sets
 * per curve kind, with bell and crossover sets chosen by an index.
 */
using Daltetia.Graphing.Services;
using Daltetia.Math;
using Daltetia.Xml;
using System.ComponentModel.Composition;
using System.Windows.Media;

namespace Daltetia.Tune.Charting
{
    public interface IOutputEqCurvesBrushFactory
    {
        SolidColorBrush CreateSigmaLineBrush();
        IEqCurveColors CreateBellBrushes(int index);
        IEqCurveColors CreateFirBrushes();
        IEqCurveColors CreateHighShelfBrushes();
        IEqCurveColors CreateLowShelfBrushes();
        IEqCurveColors CreateXOverBrushes(int index);
    }
}
