/*
 * Builds brushes for input EQ curves: sigma-line brushes, plus colour sets for the high pass, the
 * FIR high shelf, and indexed bells and low shelves.
 */
using Daltetia.Tune.Charting.Providers;
using System.Windows.Media;

namespace Daltetia.Tune.Charting
{
    public interface IInputEqCurvesBrushFactory
    {
        SolidColorBrush CreateGroupSigmaLineBrush();

        SolidColorBrush CreateSigmaLineBrush();

        IEqCurveColors CreateBellBrushes( int index );

        IEqCurveColors CreateHighPassBrushes();

        IEqCurveColors CreateFirHighShelfBrushes();

        IEqCurveColors CreateLowShelfsBrushes( int index );
    }
}
