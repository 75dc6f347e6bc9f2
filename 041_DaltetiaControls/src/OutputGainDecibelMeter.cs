/*
 * Paints a progress bar's foreground with a linear gradient whose endpoints come from the
 * control's current actual size. The brush is rebuilt and reassigned at initialization and on each
 * render size change, so the gradient follows resizes. Every brush shares the one stop collection
 * made in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daltetia.Controls
{
    public sealed class OutputGainDecibelMeter : ProgressBar
    {
        private Brush _defaultBrush;
        private readonly GradientStopCollection _defaultGradientStops;

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            _defaultBrush = GetDefaultBrush();

            this.Foreground = _defaultBrush;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            _defaultBrush = GetDefaultBrush();

            this.Foreground = _defaultBrush;
        }

        private Brush GetDefaultBrush()
        {
            // With absolute mapping these points are in device-independent pixels, so they hold
            // only for the ActualWidth and ActualHeight read at this call.
            var startPoint = new Point(this.ActualHeight, this.ActualWidth / 2);
            var endPoint = new Point(0, this.ActualWidth / 2);

            var brush = new LinearGradientBrush
            {
                EndPoint = endPoint,
                StartPoint = startPoint,
                MappingMode = BrushMappingMode.Absolute,
                GradientStops = _defaultGradientStops
            };

            return brush;
        }

        public OutputGainDecibelMeter()
        {
            // Sorted by offset, the stops are orange at 0.065, yellow at 0.15 and lime green at
            // 0.785, measured from StartPoint toward EndPoint.
            _defaultGradientStops = new GradientStopCollection
            {
                new GradientStop(Colors.LimeGreen, 0.735 + 0.050),
                new GradientStop(Colors.Yellow, 0.15),
                new GradientStop(Colors.Orange, 0.065)
            };
            
            _defaultBrush = GetDefaultBrush();

            // The whole meter is drawn at 75% opacity.
            this.Opacity = 0.75;
        }
    }
}
