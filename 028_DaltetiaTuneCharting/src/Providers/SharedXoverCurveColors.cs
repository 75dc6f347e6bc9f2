/*
 * Groups a focused and a resting stroke brush with a resting gradient fill, settable only within
 * the assembly.
 */
using System.Windows.Media;

namespace Daltetia.Tune.Charting.Providers
{
	internal sealed class SharedXoverCurveColors
	{
		public SolidColorBrush FocusedStrokeColor { get; internal set; }
		public SolidColorBrush RestingStrokeColor { get; internal set; }
		public LinearGradientBrush RestingFill { get; internal set; }
	}
}
