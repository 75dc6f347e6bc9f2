/*
 * Shows one LED rectangle whose colour gives the band the smoothed gain level is in: green,
 * yellow, orange, or the non-active background when the level is at or below MinGain. The band
 * limits come from MinGain, MaxGain and the offsets of GainMeterBackgroundBrushFactory. Like the
 * bar meter, it registers with MeterRenderCoordinator only while a metering smoother is set and
 * the element is visible. RenderMeterFrame classifies each sampled level and redraws only when the
 * band differs from the one last drawn.
 */
namespace Daltetia.TuneDriveModules.Explorer.Module.Controls
{
    using Host.Infrastructure;
    using Daltetia.Controls;
    using Styles;

    using System.Windows;
    using System.Windows.Media;

    public sealed class GainMeterLedIndicatorElement : FrameworkElement, IMeterRenderTarget
    {
        private double _greenUpperLimit;
        private double _yellowUpperLimit;
        private double _minGain;
        private double _maxGain;
        /// <summary>
        /// Equal to _yellowUpperLimit, so every level from the top of the yellow band upward shows
        /// orange.
        /// </summary>
        private double _orangeTriggerPoint;

        // Redraw only on a state transition.
        private enum VisualState : int
        {
            NonActive = 0,
            Green = 1,
            Yellow = 2,
            Orange = 3
        }

        /// <summary>
        /// The band last drawn; comparing against it lets a frame skip drawing when the band has
        /// not changed.
        /// </summary>
        private VisualState _visualState;
        private System.Windows.Rect _ledRectangle;

        public GainMeterLedIndicatorElement()
        {
            _visualState = VisualState.NonActive;

            // Frozen so the per-frame loop can draw them without cloning.
            _greenBrush = new SolidColorBrush(Colors.LimeGreen);
            _greenBrush.Freeze();
            _orangeBrush = new SolidColorBrush(Colors.Orange);
            _orangeBrush.Freeze();
            _yellowBrush = new SolidColorBrush(Colors.Yellow);
            _yellowBrush.Freeze();
            _clippedBrush = new SolidColorBrush(Colors.Red);
            _clippedBrush.Freeze();
            _nonActiveBrush = DefaultBrushes.BackgroundBrush;

            _drawingVisual = new DrawingVisual();
            _visualChildren = new VisualCollection(this) { _drawingVisual };

            Loaded += Element_Loaded;
            Unloaded += Element_Unloaded;
            IsVisibleChanged += Element_IsVisibleChanged;
        }

        private void ShowNonActive()
        {
            _visualState = VisualState.NonActive;
            Draw(_nonActiveBrush);
        }

        private void Element_Loaded(object sender, RoutedEventArgs e) => CheckObservance();

        /// <summary>
        /// Starting observation first draws the non-active state, so _visualState matches what is
        /// shown before the first frame. After that, any sampled band other than non-active causes
        /// a redraw.
        /// </summary>
        internal void CheckObservance()
        {
            bool shouldRun = _smoother != null && _smoother.IsMetering;
            if (!_isObserving && shouldRun && IsVisible)
            {
                _isObserving = true;
                ShowNonActive();
                MeterRenderCoordinator.Instance.Register(this);
            }
            else if (_isObserving && (!shouldRun || !IsVisible))
            {
                _isObserving = false;
                MeterRenderCoordinator.Instance.Unregister(this);
            }
        }

        private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) => CheckObservance();

        /// <summary>
        /// Unloading always unregisters and leaves _visualState as it is. A later Loaded redraws
        /// the non-active state through CheckObservance.
        /// </summary>
        private void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            _isObserving = false;
            MeterRenderCoordinator.Instance.Unregister(this);
        }

        public static readonly DependencyProperty SmoothedMeterLevelProperty = DependencyProperty.Register(
            nameof(SmoothedMeterLevel),
            typeof(ISmoothedMeterLevel),
            typeof(GainMeterLedIndicatorElement),
            new PropertyMetadata(
                default(ISmoothedMeterLevel),
                MeterLevelChanged));

        public ISmoothedMeterLevel SmoothedMeterLevel
        {
            get => (ISmoothedMeterLevel)GetValue(SmoothedMeterLevelProperty);
            set => SetValue(SmoothedMeterLevelProperty, value);
        }

        public static readonly DependencyProperty MinGainProperty = DependencyProperty.Register(
            nameof(MinGain),
            typeof(double),
            typeof(GainMeterLedIndicatorElement),
            new PropertyMetadata(
                default(double),
                OnComputeColorRange));

        public double MinGain
        {
            get => (double)GetValue(MinGainProperty);
            set => SetValue(MinGainProperty, value);
        }

        private static void OnComputeColorRange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ledIndicator = (GainMeterLedIndicatorElement)d;
            ledIndicator.ComputeColorRange();
        }

        /// <summary>
        /// Reads both properties back instead of using the event value, so either callback leaves
        /// all limits consistent. The green band spans LimeGreenOffset of the range above MinGain,
        /// and the yellow band spans YellowOffset of the range above that. Until MinGain or MaxGain
        /// changes from its default, every limit stays 0.
        /// </summary>
        private void ComputeColorRange()
        {
            _minGain = MinGain;
            _maxGain = MaxGain;
            var gainRange = _maxGain - _minGain;
            _greenUpperLimit = _minGain + GainMeterBackgroundBrushFactory.LimeGreenOffset * gainRange;
            _yellowUpperLimit = _greenUpperLimit + GainMeterBackgroundBrushFactory.YellowOffset * gainRange;
            _orangeTriggerPoint = _yellowUpperLimit;
        }

        public static readonly DependencyProperty MaxGainProperty = DependencyProperty.Register(
            nameof(MaxGain),
            typeof(double),
            typeof(GainMeterLedIndicatorElement),
            new PropertyMetadata(
                default(double),
                OnComputeColorRange));

        public double MaxGain
        {
            get => (double)GetValue(MaxGainProperty);
            set => SetValue(MaxGainProperty, value);
        }

        private static void MeterLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ledIndicator = (GainMeterLedIndicatorElement)d;
            // Unregistering before the swap stops the old smoother from being sampled.
            // CheckObservance then registers again if the new one is metering and the element is
            // visible.
            if (ledIndicator._isObserving)
            {
                ledIndicator._isObserving = false;
                MeterRenderCoordinator.Instance.Unregister(ledIndicator);
            }
            ledIndicator._smoother = e.NewValue as ISmoothedMeterLevel;
            // RenderMeterFrame returns early when there is no smoother, so the LED is darkened
            // here; otherwise it would keep its last colour.
            if (ledIndicator._smoother == null && ledIndicator.IsVisible)
                ledIndicator.ShowNonActive();
            ledIndicator.CheckObservance();
        }

        // Frame-tick path: read the smoothed level, redraw only when the active
        // band actually changes.
        public void RenderMeterFrame(long timestamp)
        {
            var smoother = _smoother;
            if (smoother == null)
                return;

            var gainLevel = smoother.GetLevel(timestamp);

            VisualState newState;
            // The bands are half-open: a level exactly at _greenUpperLimit is yellow, and a level
            // at or below _minGain falls through to non-active.
            if (gainLevel > _minGain && gainLevel < _greenUpperLimit)
                newState = VisualState.Green;
            else if (gainLevel >= _greenUpperLimit && gainLevel < _yellowUpperLimit)
                newState = VisualState.Yellow;
            else if (gainLevel >= _orangeTriggerPoint)
                newState = VisualState.Orange;
            else
                newState = VisualState.NonActive;

            // When the band is steady, a frame costs one sample and one comparison.
            if (newState == _visualState)
                return;

            _visualState = newState;
            Draw(BrushFor(newState));
        }

        private Brush BrushFor(VisualState state)
        {
            switch (state)
            {
                case VisualState.Green: return _greenBrush;
                case VisualState.Yellow: return _yellowBrush;
                case VisualState.Orange: return _orangeBrush;
                default: return _nonActiveBrush;
            }
        }

        private void Draw(Brush brush)
        {
            // Opening the visual replaces everything it drew before with this one rectangle.
            using (var dc = _drawingVisual.RenderOpen())
                dc.DrawRectangle(brush, null, _ledRectangle);
        }

        protected override int VisualChildrenCount
        {
            get => _visualChildren.Count;
        }

        protected override Visual GetVisualChild(int index) => _visualChildren[index];

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Only the rectangle is updated here. The visual keeps its old drawing until the next
            // Draw from a band change or ShowNonActive.
            _ledRectangle = new System.Windows.Rect(0, 0, ActualWidth, ActualHeight);
        }

        private readonly Brush _nonActiveBrush;
        private readonly SolidColorBrush _clippedBrush;
        private readonly SolidColorBrush _greenBrush;
        private readonly SolidColorBrush _orangeBrush;
        private readonly SolidColorBrush _yellowBrush;

        private readonly DrawingVisual _drawingVisual;

        private readonly VisualCollection _visualChildren;

        private bool _isObserving;
        private ISmoothedMeterLevel _smoother;
    }
}
