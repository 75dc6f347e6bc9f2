/*
 * Draws a vertical gain bar with DrawingVisuals: an optional background visual at index 0, with
 * the bar visual drawn above it. Registration with MeterRenderCoordinator follows two conditions:
 * a metering smoother is set, and the element is visible. RenderMeterFrame samples the smoother at
 * a timestamp, scales the level into the MinGain..MaxGain window and redraws only the bar
 * rectangle. Property callbacks copy the gain bounds and the clipping flag into fields, so the
 * per-frame path reads no dependency properties. A size change rebuilds the frozen brush and the
 * pixel-aligned rectangle that every drawing uses.
 */
namespace Daltetia.TuneDriveModules.Explorer.Module.Controls
{
    using Host.Infrastructure;
    using Styles;
    using System;
    using System.Windows;
    using System.Windows.Media;

    using Daltetia.Controls;

    public sealed class GainMeterElement : FrameworkElement, IMeterRenderTarget
    {
        /// <summary>
        /// Both gain callbacks keep this equal to _maxGain - _minGain, so it is current whichever
        /// bound changes last; MinGain -60 and MaxGain 0 give 60.
        /// </summary>
        private double _gainRange;
        private double _minGain;
        private double _maxGain;

        public GainMeterElement()
        {
            this.IsHitTestVisible = true;

            UseLayoutRounding = true;
            this.SnapsToDevicePixels = true;

            _drawingVisual = new DrawingVisual();
            // These entries are the element's only visual children, exposed through
            // VisualChildrenCount and GetVisualChild. The bar visual starts at index 0 and moves
            // to index 1 when a background visual is inserted.
            _visualChildren = new VisualCollection(this) { _drawingVisual };

            this.Opacity = 0.75;

            // A property-changed callback does not run for a property's default value, so the
            // default background visual is set up here directly.
            ConfigureBackgroundVisual(DefaultBrushes.BackgroundBrush);

            Loaded += Element_Loaded;
            Unloaded += Element_Unloaded;
            IsVisibleChanged += Element_IsVisibleChanged;
        }

        /// <summary>
        /// Acts only on transitions. It registers when the element is not yet observing, a metering
        /// smoother is set and the element is visible. It unregisters when the element is observing
        /// and either condition is lost. Register and Unregister are therefore never repeated back
        /// to back from this method.
        /// </summary>
        private void CheckObservance()
        {
            bool shouldRun = _smoother != null && _smoother.IsMetering;
            if (!_isObserving && shouldRun && IsVisible)
            {
                _isObserving = true;
                MeterRenderCoordinator.Instance.Register(this);
            }
            else if (_isObserving && (!shouldRun || !IsVisible))
            {
                _isObserving = false;
                MeterRenderCoordinator.Instance.Unregister(this);
            }
        }

        private void Element_Loaded(object sender, RoutedEventArgs e) => CheckObservance();

        private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) => CheckObservance();

        /// <summary>
        /// Unloading unregisters regardless of the other conditions; a later Loaded re-evaluates
        /// everything through CheckObservance.
        /// </summary>
        private void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            _isObserving = false;
            MeterRenderCoordinator.Instance.Unregister(this);
        }

        public static readonly DependencyProperty SmoothedMeterLevelProperty = DependencyProperty.Register(
            "SmoothedMeterLevel",
            typeof(ISmoothedMeterLevel),
            typeof(GainMeterElement),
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
            typeof(GainMeterElement),
            new PropertyMetadata(
                default(double),
                OnMinGainChanged));

        public double MinGain
        {
            get => (double)GetValue(MinGainProperty);
            set => SetValue(MinGainProperty, value);
        }

        private static void OnMinGainChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (GainMeterElement)d;
            element._minGain = (double)e.NewValue;
            element._gainRange = element._maxGain - element._minGain;
        }

        private static void OnMaxGainChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (GainMeterElement)d;
            element._maxGain = (double)e.NewValue;
            element._gainRange = element._maxGain - element._minGain;
        }

        public static readonly DependencyProperty MaxGainProperty = DependencyProperty.Register(
            nameof(MaxGain),
            typeof(double),
            typeof(GainMeterElement),
            new PropertyMetadata(
                default(double),
                new PropertyChangedCallback(OnMaxGainChanged)));

        public double MaxGain
        {
            get => (double)GetValue(MaxGainProperty);
            set => SetValue(MaxGainProperty, value);
        }

        private static void MeterLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var element = (GainMeterElement)d;
                // Unregistering before the swap stops the old smoother from being sampled.
                // CheckObservance then registers again only if the new one is metering and the
                // element is visible.
                if (element._isObserving)
                {
                    element._isObserving = false;
                    MeterRenderCoordinator.Instance.Unregister(element);
                }
                element._smoother = e.NewValue as ISmoothedMeterLevel;
                // Makes the first frame from the new smoother draw even if its height equals the
                // last height drawn.
                element._lastDrawnHeight = double.NaN;
                element.CheckObservance();
            }
            catch
            {
            }
        }

        public static readonly DependencyProperty IsClippingProperty = DependencyProperty.Register(
            nameof(IsClipping),
            typeof(bool),
            typeof(GainMeterElement),
            new PropertyMetadata(
                false,
                OnClippingChanged));

        public bool IsClipping
        {
            get => (bool)GetValue(IsClippingProperty);
            set => SetValue(IsClippingProperty, value);
        }
        private static void OnClippingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (GainMeterElement)d;
            var isClipping = (bool)e.NewValue;
            // The flag is cached because RenderMeterFrame reads _isClipping on every frame and
            // stops drawing while it is true.
            if (element._isClipping == isClipping)
                return;

            element._isClipping = isClipping;
            // With no usable rectangle nothing is drawn, but the cached flag still applies to
            // later frames.
            if (element._isRectangleEmpty)
                return;

            if (isClipping)
                using (var dc = element._drawingVisual.RenderOpen())
                    dc.DrawRectangle(System.Windows.Media.Brushes.Red, null, element._rectangle);
            else
            {
                // Clearing draws a zero-height bar to wipe the red fill, and the NaN makes the
                // next frame redraw the real level.
                using (var dc = element._drawingVisual.RenderOpen())
                    dc.DrawRectangle(element._brush, null, new Rect(0, 0, element._rectangle.Width, 0));
                element._lastDrawnHeight = double.NaN;
            }
        }

        // Frame-tick path. Only the rectangle height is redrawn (brush and
        // geometry are cached) and only when the smoothed value has moved by at least
        // half a device pixel.
        // When IsClipping is true we keep the red alarm visual and skip every update.
        public void RenderMeterFrame(long timestamp)
        {
            if (_isRectangleEmpty || _isClipping)
                return;

            var smoother = _smoother;
            if (smoother == null)
                return;

            double height = ScaleToHeight(smoother.GetLevel(timestamp));
            // _lastDrawnHeight is NaN until the first draw (and after a clipping
            // transition), so the first frame always draws while the sub-pixel
            // skip still applies afterwards.
            if (double.IsNaN(_lastDrawnHeight) || Math.Abs(height - _lastDrawnHeight) >= PixelEpsilon)
            {
                // The bar grows up from the bottom. With a rectangle height of 200 and a bar
                // height of 50, the drawn rectangle starts at y = 150.
                var target = new Rect(
                    0, _rectangle.Height - height,
                    _rectangle.Width, height);

                using (var dc = _drawingVisual.RenderOpen())
                    dc.DrawRectangle(_brush, null, target);

                _lastDrawnHeight = height;
            }
        }

        // Values outside the gain window are clamped (display only).
        private double ScaleToHeight(double value)
        {
            // Worked example: MinGain -60, MaxGain 0 and a height of 200 map -15 to 45 / 60 * 200
            // = 150. The strict bounds send a value equal to MinGain to 0. When MinGain equals
            // MaxGain, no value lies strictly between them, so the division by a zero range is
            // never reached.
            if (value > _minGain && value < _maxGain)
                return Math.Abs((value - _minGain) / _gainRange * _rectangle.Height);

            return value >= _maxGain ? _rectangle.Height : 0.0;
        }

        private const double PixelEpsilon = 0.5;

        protected override int VisualChildrenCount
        {
            get => _visualChildren.Count;
        }

        /// <summary>
        /// Overriding these two members is what makes WPF render the DrawingVisuals held in the
        /// collection.
        /// </summary>
        protected override Visual GetVisualChild(int index) => _visualChildren[index];

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // The brush is rebuilt for each new size and frozen, so RenderMeterFrame can reuse it
            // on every frame.
            var brushFactory = new GainMeterBackgroundBrushFactory();
            _brush = brushFactory.Create(sizeInfo.NewSize);
            _brush.Freeze();

            //Create a rectangle sitting on the border edges.
            var fullSizeRect = new Rect(0, 0, ActualWidth, ActualHeight);
            var shapesProvider = new PixelAlignedShapesProvider();
            _rectangle = shapesProvider.GetRect(this, fullSizeRect);
            // Every drawing path checks this cached flag. Resetting _lastDrawnHeight makes the
            // next frame redraw the bar at the new scale.
            _isRectangleEmpty = _rectangle.IsEmpty;
            _lastDrawnHeight = double.NaN;
            RedrawBackground();

            base.OnRenderSizeChanged(sizeInfo);
        }

        public static readonly DependencyProperty BackgroundBrushProperty =
            DependencyProperty.Register(
                nameof(BackgroundBrush),
                typeof(Brush),
                typeof(GainMeterElement),
                new FrameworkPropertyMetadata(
                    DefaultBrushes.BackgroundBrush,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnBackgroundBorderBrushChanged,
                    CoerceBackgrounBrush));

        public Brush BackgroundBrush
        {
            get => (Brush)GetValue(BackgroundBrushProperty);
            set => SetValue(BackgroundBrushProperty, value);
        }

        private static object CoerceBackgrounBrush(DependencyObject d, object baseValue)
        {
            return baseValue;
        }

        private static void OnBackgroundBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pathIndicator = (GainMeterElement)d;
            var newBorderBrush = (Brush)e.NewValue;
            pathIndicator.ConfigureBackgroundVisual(newBorderBrush);
        }

        /// <summary>
        /// Always removes the current background visual first. It then adds a fresh one only when
        /// the brush is neither null nor Brushes.Transparent. That comparison is by reference, so
        /// any other transparent brush instance still gets a visual.
        /// </summary>
        private void ConfigureBackgroundVisual(Brush brush)
        {
            //If user replaces a non null brush with a null or transparent brush, then remove the background visual.
            if (_drawBackgound == true)
            {
                _drawBackgound = false;
                _visualChildren.Remove(_backgroundVisual);
            }

            //If first time setting brush, or replacing older background brush with a non transparent brush, then add background visual.
            var mustUpdateVisual = brush != null && brush != Brushes.Transparent;
            if (mustUpdateVisual == true)
            {
                _backgroundVisual = new DrawingVisual();
                // Index 0 keeps the background below the bar visual in drawing order.
                _visualChildren.Insert(0, _backgroundVisual);
                _drawBackgound = true;
            }
            else
            {
                //If user default a brush to null or transparent without explicitly setting a brush, then disable background visual.
                _drawBackgound = false;
                _backgroundVisual = null;
            }

            RedrawBackground();
        }

        private void RedrawBackground()
        {
            //NOTE: Redrawing of background occurs on mutiple occasions.
            if (_drawBackgound == false || _isRectangleEmpty == true)
                return;

            //NOTE: This helps with initial rendering before mouse interactions occur.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The queued work reads _backgroundVisual again when it runs. If the background
                // was removed in the meantime it does nothing; otherwise it draws the brush and
                // rectangle current at that moment.
                var visual = _backgroundVisual;
                if (visual == null)
                    return;
                using (var dc = visual.RenderOpen())
                    dc.DrawRectangle(BackgroundBrush, null, _rectangle);
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        private readonly DrawingVisual _drawingVisual;

        private readonly VisualCollection _visualChildren;
        private bool _isClipping;

        private bool _drawBackgound;
        private DrawingVisual _backgroundVisual;

        /// <summary>
        /// Set only in OnRenderSizeChanged and shared by the bar, the clipping fill and the
        /// background drawing.
        /// </summary>
        private Rect _rectangle;
        private bool _isRectangleEmpty;

        // Registered with the render coordinator only while this meter is both
        // loaded and visible.
        private bool _isObserving;
        private ISmoothedMeterLevel _smoother;

        // Last rendered height, used to skip frames whose change is less than half
        // a device pixel (NaN = nothing drawn yet / just after a clipping transition).
        private double _lastDrawnHeight = double.NaN;

        private System.Windows.Media.Brush _brush;
    }
}
