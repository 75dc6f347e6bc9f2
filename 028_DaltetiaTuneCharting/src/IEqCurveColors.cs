/*
 * Bundles the brushes an EQ curve needs: resting and input-focus strokes, and grab-handle stroke
 * and fill. It also holds gradient inner fills for the positive, negative, left-hand and
 * right-hand highlighted states and the positive and negative resting states.
 */
using System.Windows.Media;

namespace Daltetia.Tune.Charting
{
    public interface IEqCurveColors
    {
        SolidColorBrush RestingStroke { get; }
        SolidColorBrush InputFocusStroke { get; }
        LinearGradientBrush PositiveHighlightedInnerFill { get; }
        LinearGradientBrush NegativeHighlightedInnerFill { get; }
        LinearGradientBrush LeftHandHighlightedInnerFill { get; }
        LinearGradientBrush RightHandHighlightedInnerFill { get; }
        SolidColorBrush GrabHandleStroke { get; }
        SolidColorBrush GrabHandleFill { get; }
        LinearGradientBrush PositiveRestingInnerFill { get; }
        LinearGradientBrush NegativeRestingInnerFill { get; }
    }
}
