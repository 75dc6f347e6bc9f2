/*
 * Draws a vertical gain meter from stacked DrawingVisuals: an optional background, a level bar
 * rising from the bottom, and a thin peak-hold band. The element registers with
 * MeterRenderCoordinator.Instance only while it is visible and its ISmoothedMeterLevel reports
 * IsMetering. RenderMeterFrame samples level and peak at a timestamp, scales each between MinGain
 * and MaxGain onto the pixel-aligned control rectangle, and re-renders a visual only when its
 * value moved by PixelEpsilon or more. Size changes rebuild the level brush and rectangle and
 * clear the per-visual caches, so the next frame repaints fully.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Daltetia.Controls;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Styles;

namespace Daltetia.TuneDriveModule.Module.Controls
{
    public sealed class GainMeterElement : FrameworkElement, IMeterRenderTarget
    {
        /// <summary>
        /// Minimum change between a newly scaled height and the last drawn one before a visual is
        /// re-rendered. For example, with a last height of 100, a new height of 100.3 is skipped
        /// and 100.6 is redrawn.
        /// </summary>
        private const double PixelEpsilon = 0.5;

        public GainMeterElement()
        {
            IsHitTestVisible = true;
            UseLayoutRounding = true;
            SnapsToDevicePixels = true;

            _meterLevelVisual = new DrawingVisual();
            _peakVisual = new DrawingVisual();

            // Child order sets z-order, with later children drawn on top. The peak band therefore
            // covers the level bar, and ConfigureBackgroundVisual inserts any background at index
            // 0, beneath both.
            _visualChildren = new VisualCollection(this)
            {
                _meterLevelVisual,
                _peakVisual
            };

            Opacity = 0.75;

            // Runs before any size is known; the background is repainted with the real rectangle
            // once OnRenderSizeChanged runs.
            ConfigureBackgroundVisual(DefaultBrushes.BackgroundBrush);

            Loaded += Element_Loaded;
            Unloaded += Element_Unloaded;
            IsVisibleChanged += Element_IsVisibleChanged;

            _peakHoldBrush = Brushes.DarkGray;
        }

        private readonly DrawingVisual _meterLevelVisual;
        private readonly DrawingVisual _peakVisual;
        private readonly VisualCollection _visualChildren;

        private double _gainRange;
        private double _minGain;
        private double _maxGain;
        private Brush _meterLevelBrush;
        private Brush _peakHoldBrush;
        /// <summary>
        /// True only while _backgroundVisual is in _visualChildren. ConfigureBackgroundVisual
        /// relies on it to remove the old visual before adding a new one.
        /// </summary>
        private bool _drawBackgound;
        private DrawingVisual _backgroundVisual;
        private Rect _controlRectangle;
        /// <summary>
        /// Set from _controlRectangle.IsEmpty on each size change. While it is true,
        /// RenderMeterFrame and RedrawBackground draw nothing.
        /// </summary>
        private bool _isRectangleEmpty;
        /// <summary>
        /// Tracks whether this element is registered with the coordinator, so Register and
        /// Unregister are called only on transitions.
        /// </summary>
        private bool _isObserving;
        private ISmoothedMeterLevel _smoother;

        // Per-meter pixel replay cache
        private double _lastDrawnMeterHeight = double.NaN;
        /// <summary>
        /// NaN in either cache forces the next RenderMeterFrame to redraw that visual.
        /// MeterLevelChanged and OnRenderSizeChanged reset both caches to NaN.
        /// </summary>
        private double _lastDrawnPeakY = double.NaN;

        /// <summary>
        /// Registers when a smoother is set, reports IsMetering and the element is visible.
        /// Unregisters once any of those stops holding, and does nothing when the state is
        /// unchanged.
        /// </summary>
        private void CheckObservance()
        {
            var shouldObserve = _smoother != null && _smoother.IsMetering;
            if (!_isObserving && shouldObserve && IsVisible)
            {
                _isObserving = true;

                MeterRenderCoordinator.Instance.Register(this);
            }
            else if (_isObserving && (!shouldObserve || !IsVisible))
            {
                _isObserving = false;

                MeterRenderCoordinator.Instance.Unregister(this);
            }
        }

        private void Element_Loaded(object sender, RoutedEventArgs e) => CheckObservance();

        private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) => CheckObservance();

        /// <summary>
        /// Unregisters even if the flag was already false, and clears the flag so a later Loaded
        /// can register again through CheckObservance.
        /// </summary>
        private void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            _isObserving = false;

            MeterRenderCoordinator.Instance.Unregister(this);
        }

        public ISmoothedMeterLevel SmoothedMeterLevel
        {
            get => (ISmoothedMeterLevel) GetValue(SmoothedMeterLevelProperty);
            set => SetValue(SmoothedMeterLevelProperty, value);
        }

        public static readonly DependencyProperty SmoothedMeterLevelProperty
            = DependencyProperty.Register("SmoothedMeterLevel",
                                          typeof(ISmoothedMeterLevel),
                                          typeof(GainMeterElement),
                                          new PropertyMetadata(default(ISmoothedMeterLevel), MeterLevelChanged));

        public double MinGain
        {
            get => (double)GetValue(MinGainProperty);
            set => SetValue(MinGainProperty, value);
        }

        public static readonly DependencyProperty MinGainProperty
            = DependencyProperty.Register("MinGain",
                                          typeof(double),
                                          typeof(GainMeterElement),
                                          new PropertyMetadata(0d,
                                                               OnMinGainChanged));

        /// <summary>
        /// Recomputes the range from the new minimum and the cached maximum. For example, MinGain
        /// -60 with MaxGain 0 gives a range of 60.
        /// </summary>
        private static void OnMinGainChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (GainMeterElement) d;
            @this._minGain = (double)e.NewValue;
            @this._gainRange = @this._maxGain - @this._minGain;
        }

        public static readonly DependencyProperty MaxGainProperty
            = DependencyProperty.Register("MaxGain",
                                          typeof(double),
                                          typeof(GainMeterElement),
                                          new PropertyMetadata(0d,
                                                               OnMaxGainChanged));

        private static void OnMaxGainChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (GainMeterElement) d;
            @this._maxGain = (double)e.NewValue;
            @this._gainRange = @this._maxGain - @this._minGain;
        }

        public double MaxGain
        {
            get => (double)GetValue(MaxGainProperty);
            set => SetValue(MaxGainProperty, value);
        }

        private static void MeterLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var @this = (GainMeterElement) d;

                // The smoother behind the level has been replaced: re-evaluate observance
                // from scratch rather than assuming the previous arrangement
                if (@this._isObserving)
                {
                    @this._isObserving = false;
                    MeterRenderCoordinator.Instance.Unregister(@this);
                }

                // A null new value leaves _smoother null, so CheckObservance keeps the element
                // unregistered and RenderMeterFrame returns early.
                @this._smoother = e.NewValue as ISmoothedMeterLevel;

                // Invalidate the pixel replay cache: the new level may bear no
                // relation to the previous one
                @this._lastDrawnMeterHeight = double.NaN;
                @this._lastDrawnPeakY = double.NaN;

                @this.CheckObservance();
            }
            catch { }
        }

        /// <summary>
        /// Reads the smoother snapshots for the meter band and redraws only what moved
        /// by at least a device pixel since the previous frame
        /// </summary>
        public void RenderMeterFrame(long timestamp)
        {
            if (_isRectangleEmpty)
            {
                return;
            }

            var smoother = _smoother;
            if (smoother is null)
            {
                return;
            }

            double meterHeight = ScaleToHeight(smoother.GetLevel(timestamp));

            // IsNaN short-circuits for a fresh cache; otherwise the bar is redrawn only when its
            // height moved by PixelEpsilon or more.
            if (double.IsNaN(_lastDrawnMeterHeight) || System.Math.Abs(meterHeight - _lastDrawnMeterHeight) >= PixelEpsilon)
            {
                // The bar is anchored at the bottom edge. With a Height of 200 and a meterHeight
                // of 100, it spans y 100 to 200, filling the lower half.
                var levelRect = new Rect(0, _controlRectangle.Height - meterHeight, _controlRectangle.Width, meterHeight);

                // RenderOpen replaces the visual's previous content, so each redraw leaves exactly
                // one rectangle.
                using (DrawingContext dc = _meterLevelVisual.RenderOpen())
                {
                    dc.DrawRectangle(_meterLevelBrush, null, levelRect);
                }

                _lastDrawnMeterHeight = meterHeight;
            }

            double peakY = ScaleToHeight(smoother.GetPeak(timestamp));

            if (double.IsNaN(_lastDrawnPeakY) || System.Math.Abs(peakY - _lastDrawnPeakY) >= PixelEpsilon)
            {
                // The peak band is a fixed 5 units tall, with its top edge at the scaled peak
                // measured up from the bottom.
                var peakRect = new Rect(0, _controlRectangle.Height - peakY, _controlRectangle.Width, 5);

                using (DrawingContext dc = _peakVisual.RenderOpen())
                {
                    dc.DrawRectangle(_peakHoldBrush, null, peakRect);
                }

                _lastDrawnPeakY = peakY;
            }
        }

        /// <summary>
        /// Maps a gain linearly onto 0..Height. With MinGain -60, MaxGain 0 and Height 200, a value
        /// of -30 gives 30 / 60 * 200 = 100. Values at or below the minimum give 0 and values at or
        /// above the maximum give the full height, so the division runs only strictly inside the
        /// range and never when MinGain equals MaxGain.
        /// </summary>
        private double ScaleToHeight(double value)
        {
            if (value > _minGain && value < _maxGain)
            {
                return System.Math.Abs((value - _minGain) / _gainRange * _controlRectangle.Height);
            }
            return value >= _maxGain ? _controlRectangle.Height : 0d;
        }

        // Provide a required override for the VisualChildrenCount property.
        protected override int VisualChildrenCount => _visualChildren.Count;

        // Provide a required override for the GetVisualChild method.
        protected override Visual GetVisualChild(int index) => _visualChildren[index];

        /// <summary>
        /// The level brush is rebuilt for the new size and frozen, which makes it read-only. The
        /// drawing rectangle comes from PixelAlignedShapesProvider using the actual size.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            var brushFactory = new GainMeterBackgroundBrushFactory();
            _meterLevelBrush = brushFactory.Create(sizeInfo.NewSize);
            _meterLevelBrush.Freeze();

            var rect = new Rect(0, 0, ActualWidth, ActualHeight);
            var shapesProvider = new PixelAlignedShapesProvider();
            _controlRectangle = shapesProvider.GetRect(this, rect);

            _isRectangleEmpty = _controlRectangle.IsEmpty;

            // The brush and geometry have changed: the cached pixel values no
            // longer correspond to what is on the surface
            _lastDrawnMeterHeight = double.NaN;
            _lastDrawnPeakY = double.NaN;

            RedrawBackground();

            base.OnRenderSizeChanged(sizeInfo);
        }

        public Brush BackgroundBrush
        {
            get => (Brush) GetValue(BackgroundBrushProperty);
            set => SetValue(BackgroundBrushProperty, value);
        }

        public static readonly DependencyProperty BackgroundBrushProperty
            = DependencyProperty.Register("BackgroundBrush",
                                          typeof(Brush),
                                          typeof(GainMeterElement),
                                          new FrameworkPropertyMetadata(
                                              DefaultBrushes.BackgroundBrush,
                                              FrameworkPropertyMetadataOptions.AffectsRender,
                                              OnBackgroundBorderBrushChanged,
                                              CoerceBackgrounBrush));

        private static object CoerceBackgrounBrush(DependencyObject d, object baseValue)
        {
            return baseValue;
        }

        private static void OnBackgroundBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (GainMeterElement)d;
            @this.ConfigureBackgroundVisual((Brush)e.NewValue);
        }

        /// <summary>
        /// Drops any existing background visual, then adds a fresh one at index 0 only when the
        /// brush is non-null and is not the shared Brushes.Transparent instance. That comparison is
        /// by reference, so another transparent brush still gets a visual.
        /// </summary>
        private void ConfigureBackgroundVisual(Brush brush)
        {
            if (_drawBackgound)
            {
                _drawBackgound = false;
                _visualChildren.Remove(_backgroundVisual);
            }
            bool useBackgroundBrush = brush != null && brush != Brushes.Transparent;

            if (useBackgroundBrush)
            {
                _backgroundVisual = new DrawingVisual();
                _visualChildren.Insert(0, _backgroundVisual);
                _drawBackgound = true;
            }
            else
            {
                _drawBackgound = false;
                _backgroundVisual = null;
            }

            RedrawBackground();
        }

        /// <summary>
        /// The local copy makes a queued draw paint the visual that was current at queue time, even
        /// if ConfigureBackgroundVisual swaps the field first. BackgroundBrush and
        /// _controlRectangle are read when the action runs.
        /// </summary>
        private void RedrawBackground()
        {
            if (_drawBackgound && !_isRectangleEmpty)
            {
                var backgroundVisual = _backgroundVisual;

                // Dispatcher is used to avoid cross thread manipulating the DrawingVisuals
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        using (DrawingContext dc = backgroundVisual.RenderOpen())
                        {
                            dc.DrawRectangle(BackgroundBrush, null, _controlRectangle);
                        }
                    }), System.Windows.Threading.DispatcherPriority.Render);
            }
        }
    }
}
