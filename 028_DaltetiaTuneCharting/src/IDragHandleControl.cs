/*
 * An internal contract for a drag handle: its movement, the curve it drives, and its quadrant
 * state.
 */
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.Tune.Charting
{
    internal interface IDragHandleControl
    {
        Movement Movement { get; }

        ResponseCurveBase AssociatedCurve { get; set; }

        ParamQuadrant Quadrant { get; set; }

        int CurrentQuadrantsBits { get; set; }
    }
}
