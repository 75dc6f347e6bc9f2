/*
 * Draws a vertical level meter from an ISmoothedMeterLevel source. Each Changed event redraws a
 * bar whose height shows where the value sits between MinGain and MaxGain. Each PeakHoldChanged
 * event redraws a 5-unit-high marker at the matching height. Drawing goes into separate
 * DrawingVisual children held in a VisualCollection, with an optional background visual kept at
 * index 0 underneath them. The element listens to the source only while it is visible, through
 * CheckObservance, and drops its handlers on Unloaded or when the source is replaced.
 * OnRenderSizeChanged rebuilds the level brush and the rectangle that every draw uses.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Daltetia.Controls;
using Daltetia.Host.Infrastructure;
using Daltetia.Styles;

namespace Daltetia.TuneDriveModule.Module.Controls
{
    public sealed class GainMeterElement : FrameworkElement
    {
        /// <summary>
        /// Cached MaxGain minus MinGain, recomputed by both gain property callbacks; the level and
        /// peak handlers divide by it.
        /// </summary>
        double _gainRange;

        public GainMeterElement()
        {
            IsHitTestVisible = true;
            UseLayoutRounding = true;
            SnapsToDevicePixels = true;

            _meterLevelVisual = new DrawingVisual();
            _peakVisual = new DrawingVisual();
            // Child order sets the drawing order: the level bar first, then the peak bar on top.
            // The background visual is inserted before these, so it is drawn first, underneath.
            _visualChildren = new VisualCollection(this) { _meterLevelVisual, _peakVisual };
            // Opacity applies to the whole element, so the background, the level bar and the peak
            // marker are all drawn at 75%.
            Opacity = 0.75;
            // Builds the background visual from the default brush before any size is known. The
            // BackgroundBrush property defaults to the same brush, so its change callback does not
            // run until a different brush is set.
            ConfigureBackgroundVisual(DefaultBrushes.BackgroundBrush);
            // Loaded and visibility changes both go through CheckObservance, while Unloaded
            // unsubscribes directly.
            Loaded += Element_Loaded;
            Unloaded += Element_Unloaded;
            IsVisibleChanged += Element_IsVisibleChanged;

            // The peak marker brush is fixed here and is not exposed as a property.
            _peakHoldBrush = Brushes.DarkGray;
        }


        /// <summary>
        /// Subscribes when visible and not yet subscribed, and unsubscribes when subscribed but
        /// hidden. _isObserving keeps the handlers from being attached twice. With no source set,
        /// it does nothing.
        /// </summary>
        void CheckObservance()
        {
            if (SmoothedMeterLevel != null)
            {
                if (!_isObserving && IsVisible)
                {
                    _isObserving = true;

                    SmoothedMeterLevel.Changed += MeterChanged;
                    SmoothedMeterLevel.PeakHoldChanged += PeakHoldChanged;
                }
                else if (_isObserving && !IsVisible)
                {
                    _isObserving = false;
                    SmoothedMeterLevel.Changed -= MeterChanged;
                    SmoothedMeterLevel.PeakHoldChanged -= PeakHoldChanged;
                }
            }
        }

        void Element_Loaded(object sender, RoutedEventArgs e)
        {
            CheckObservance();
        }
        void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CheckObservance();
        }
        /// <summary>
        /// Drops both handlers and clears _isObserving whatever the visibility, so a later Loaded
        /// or IsVisibleChanged can subscribe again.
        /// </summary>
        void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            if (SmoothedMeterLevel != null)
            {
                _isObserving = false;
                SmoothedMeterLevel.Changed -= MeterChanged;
                SmoothedMeterLevel.PeakHoldChanged -= PeakHoldChanged;
            }
        }

        #region DependencyProperties
        public static readonly DependencyProperty SmoothedMeterLevelProperty =
            DependencyProperty.Register("SmoothedMeterLevel", typeof(ISmoothedMeterLevel), typeof(GainMeterElement)
                , new PropertyMetadata(null, MeterLevelChanged));

        public ISmoothedMeterLevel SmoothedMeterLevel
        {
            get { return (ISmoothedMeterLevel)GetValue(SmoothedMeterLevelProperty); }
            set { SetValue(SmoothedMeterLevelProperty, value); }
        }

        public static readonly DependencyProperty MinGainProperty =
            DependencyProperty.Register("MinGain",
                typeof(double), typeof(GainMeterElement), new PropertyMetadata(0.0, OnMinGainChanged));

        public double MinGain
        {
            get { return (double)GetValue(MinGainProperty); }
            set { SetValue(MinGainProperty, value); }
        }
        /// <summary>
        /// Stores the new minimum in a field and recomputes the range; for example, MinGain -60
        /// with MaxGain 0 gives a range of 60.
        /// </summary>
        static void OnMinGainChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var mel = (GainMeterElement)d;
            mel._minGain = (double)e.NewValue;
            mel._gainRange = mel._maxGain - mel._minGain;
        }

        public static readonly DependencyProperty MaxGainProperty =
        DependencyProperty.Register("MaxGain",
            typeof(double), typeof(GainMeterElement), new PropertyMetadata(0.0, OnMaxGainChanged));

        double _minGain;
        /// <summary>
        /// Mirror of OnMinGainChanged for the upper bound, keeping _gainRange in step with both
        /// fields.
        /// </summary>
        static void OnMaxGainChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var mel = (GainMeterElement)d;
            mel._maxGain = (double)e.NewValue;
            mel._gainRange = mel._maxGain - mel._minGain;
        }

        public double MaxGain
        {
            get { return (double)GetValue(MaxGainProperty); }
            set { SetValue(MaxGainProperty, value); }
        }

        double _maxGain;

        /// <summary>
        /// Detaches both handlers from the previous source and resets _isObserving, then lets
        /// CheckObservance subscribe to the new source if the element is visible. Any exception
        /// raised here is swallowed.
        /// </summary>
        static void MeterLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GainMeterElement mel = null;
            try
            {
                mel = (GainMeterElement)d;
                if (e.OldValue is ISmoothedMeterLevel oldvalue && oldvalue != null)
                {
                    oldvalue.Changed -= mel.MeterChanged;
                    oldvalue.PeakHoldChanged -= mel.PeakHoldChanged;
                    mel._isObserving = false;
                }
                if (e.NewValue is ISmoothedMeterLevel val && val != null)
                {
                    mel.CheckObservance();
                }
            }
            catch
            {
                return;
            }
        }
        #endregion

        /// <summary>
        /// Maps the peak value to a height measured up from the bottom of the rectangle. Values at
        /// or above MaxGain put the marker at the top edge, and values at or below MinGain put it
        /// at the bottom.
        /// </summary>
        void PeakHoldChanged(object sender, SmoothedValueChangedEventArgs e)
        {

            double height = 0;
            if (e.Value > _minGain && e.Value < _maxGain)
            {
                // With MinGain -60, MaxGain 0 and a 100-high rectangle, a value of -15 gives (-15
                // + 60) / 60 * 100 = 75, so the marker's top is at y = 25.
                height = Math.Abs((e.Value - _minGain) / _gainRange * _controlRectangle.Height);
            }
            else if (e.Value >= _maxGain)
            {
                height = _controlRectangle.Height;
            }
            else
            {
                height = 0;
            }

            Rect rect = new Rect(0, _controlRectangle.Height - height, _controlRectangle.Width, 5);

            // The rectangle is computed here and captured, and the draw is queued on the element's
            // dispatcher at Render priority. RenderOpen replaces whatever the peak visual held
            // before.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                using (var dc = _peakVisual.RenderOpen())
                {
                    dc.DrawRectangle(_peakHoldBrush, null, rect);
                }
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// Uses the same mapping as PeakHoldChanged, but fills the bar from the computed top down
        /// to the bottom of the rectangle with the size-dependent level brush.
        /// </summary>
        void MeterChanged(object sender, SmoothedValueChangedEventArgs e)
        {
            double height = 0;
            if (e.Value > _minGain && e.Value < _maxGain)
            {
                height = Math.Abs((e.Value - _minGain) / _gainRange * _controlRectangle.Height);
            }
            else if (e.Value >= _maxGain)
            {
                height = _controlRectangle.Height;
            }
            else
            {
                height = 0;
            }

            // Example: a height of 75 in a 100-high rectangle gives Rect(0, 25, width, 75), a bar
            // anchored at the bottom.
            Rect rect = new Rect(0, _controlRectangle.Height - height, _controlRectangle.Width, height);

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                using (var dc = _meterLevelVisual.RenderOpen())
                {
                    dc.DrawRectangle(_meterLevelBrush, null, rect);
                }
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// The children are the background when present, then the level bar, then the peak marker,
        /// which is also their drawing order.
        /// </summary>
        protected override int VisualChildrenCount => _visualChildren.Count;

        protected override Visual GetVisualChild(int index) => _visualChildren[index];

        /// <summary>
        /// Rebuilds and freezes the level brush for the new size, recomputes the drawing rectangle
        /// from the actual size, and redraws the background. The bars already drawn keep their old
        /// geometry until the next meter event.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            var meterLevelBrushFactory = new GainMeterBackgroundBrushFactory();
            _meterLevelBrush = meterLevelBrushFactory.Create(sizeInfo.NewSize);
            _meterLevelBrush.Freeze();

            var fullRectangle = new Rect(0, 0, ActualWidth, ActualHeight);
            var alignedElementsFactory = new PixelAlignedShapesProvider();
            _controlRectangle = alignedElementsFactory.GetRect(this, fullRectangle);
            // Lets RedrawBackground skip drawing while the element has no usable area.
            _isRectangleEmpty = _controlRectangle.IsEmpty;

            RedrawBackground();
            base.OnRenderSizeChanged(sizeInfo);
        }

        #region backgroundStuff
        public static readonly DependencyProperty BackgroundBrushProperty =
            DependencyProperty.Register(
                "BackgroundBrush",
                typeof(Brush),
                typeof(GainMeterElement),
                new FrameworkPropertyMetadata(
                    DefaultBrushes.BackgroundBrush,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnBackgroundBorderBrushChanged,
                    CoerceBackgrounBrush));

        public Brush BackgroundBrush
        {
            get { return (Brush)GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }

        /// <summary>
        /// Coercion passes the value through unchanged.
        /// </summary>
        static object CoerceBackgrounBrush(DependencyObject d, object baseValue)
        {
            return baseValue;
        }

        /// <summary>
        /// Each new brush rebuilds the background visual via ConfigureBackgroundVisual.
        /// </summary>
        static void OnBackgroundBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (GainMeterElement)d;
            var brush = (Brush)e.NewValue;
            element.ConfigureBackgroundVisual(brush);
        }

        /// <summary>
        /// Removes any existing background visual. It then inserts a new one at index 0, beneath
        /// the bars, unless the brush is null or is the shared Brushes.Transparent instance. That
        /// test compares references, so another transparent brush still gets a visual.
        /// </summary>
        void ConfigureBackgroundVisual(Brush brush)
        {
            if (_drawBackgound)
            {
                _drawBackgound = false;
                _visualChildren.Remove(_backgroundVisual);
            }

            bool createVisual = brush != null && brush != Brushes.Transparent;

            if (createVisual)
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

        void RedrawBackground()
        {
            // Nothing is drawn without a background visual or with an empty rectangle. The visual
            // is copied to a local so the queued draw uses the instance current at call time. The
            // draw reads the BackgroundBrush property, not the brush passed to
            // ConfigureBackgroundVisual.
            if (!_drawBackgound || _isRectangleEmpty) return;

            var backgroundVisual = _backgroundVisual;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                using (var dc = backgroundVisual.RenderOpen())
                {
                    dc.DrawRectangle(BackgroundBrush, null, _controlRectangle);
                }
            }), DispatcherPriority.Render);
        }

        #endregion backgroundStuff

        #region fields        

        /// <summary>
        /// Built for each size in OnRenderSizeChanged; null until the first size change.
        /// </summary>
        Brush _meterLevelBrush;
        Brush _peakHoldBrush;

        readonly DrawingVisual _meterLevelVisual;
        readonly DrawingVisual _peakVisual;

        readonly VisualCollection _visualChildren;
        bool _drawBackgound;
        DrawingVisual _backgroundVisual;

        /// <summary>
        /// Area that all three visuals draw into, set in OnRenderSizeChanged.
        /// </summary>
        Rect _controlRectangle;
        bool _isRectangleEmpty;
        #endregion
        /// <summary>
        /// True while MeterChanged and PeakHoldChanged are attached to the current source.
        /// </summary>
        bool _isObserving;
    }
}
