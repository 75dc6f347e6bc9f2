/*
 * Renders a bar that follows an ISmoothedMeterLevel, filled from the top in proportion to where
 * the value sits between MinGain and MaxGain, over an optional background rectangle. The element
 * owns its visuals: a meter DrawingVisual and, when the background brush has color, a background
 * DrawingVisual placed before it so it draws underneath. The Changed handler is attached only
 * while the element is loaded and visible, tracked by _isObserving. All drawing is queued to the
 * element's dispatcher at Render priority rather than done in OnRender.
 */
using Daltetia.Host.Infrastructure;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Daltetia.Controls
{
    public sealed class VxProtectionMeterElement : FrameworkElement
    {
        /// <summary>
        /// These mirror MinGain and MaxGain so MeterChanged reads plain fields; both change
        /// callbacks recompute _gainRange.
        /// </summary>
        private double _gainRange;
        private double _minGain;
        private double _maxGain;
        /// <summary>
        /// True while a bar is drawn, so a level at or below MinGain clears the visual once instead
        /// of on every update.
        /// </summary>
        private bool _isTriggered;

        private bool _drawBackgound;
        private DrawingVisual _backgroundVisual;
        private readonly Brush _meterBrush;
        private readonly DrawingVisual _drawingVisual;
        private readonly VisualCollection _visualChildren;

        /// <summary>
        /// Pixel-aligned bounds from the last size change.
        /// </summary>
        private Rect _rectangle;
        private bool _isRectangleEmpty;

        public VxProtectionMeterElement()
        {
            _meterBrush = DefaultBrushes.ProtectionMeterBrush;
            _drawingVisual = new DrawingVisual();
            _visualChildren = new VisualCollection(this) { _drawingVisual };

            // Sets up the background for the default brush, since property change callbacks do not
            // run for a default value.
            ConfigureBackgroundVisual(DefaultBrushes.BackgroundBrush);
            this.Loaded += Element_Loaded;
            this.Unloaded += Element_Unloaded;
            this.IsVisibleChanged += Element_IsVisibleChanged;
        }

        private void Element_Loaded(object sender, RoutedEventArgs e)
        {
            CheckObservance();
        }

        /// <summary>
        /// Attaches when not yet observing, a meter is set and the element is visible; detaches
        /// when observing and the element turns invisible. The flag prevents a second subscription
        /// when Loaded and IsVisibleChanged both arrive.
        /// </summary>
        private void CheckObservance()
        {
            bool hasMeter = this.SmoothedMeterLevel is not null;
            if (!_isObserving && hasMeter && this.IsVisible)
            {
                _isObserving = true;
                this.SmoothedMeterLevel.Changed += MeterChanged;
            }
            else if (_isObserving && hasMeter && !this.IsVisible)
            {
                _isObserving = false;
                this.SmoothedMeterLevel.Changed -= MeterChanged;
            }
        }

        private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CheckObservance();
        }

        private void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches whenever a meter is set, whatever the flag says, so a later Loaded can
            // attach again.
            if (this.SmoothedMeterLevel is not null)
            {
                this.SmoothedMeterLevel.Changed -= MeterChanged;
                _isObserving = false;
            }
        }

        public ISmoothedMeterLevel SmoothedMeterLevel
        {
            get { return (ISmoothedMeterLevel)GetValue(SmoothedMeterLevelProperty); }
            set { SetValue(SmoothedMeterLevelProperty, value); }
        }
        public static readonly DependencyProperty SmoothedMeterLevelProperty =
            DependencyProperty.Register("SmoothedMeterLevel", typeof(ISmoothedMeterLevel), typeof(VxProtectionMeterElement),
                new PropertyMetadata(null, MeterLevelChanged));

        public double MinGain
        {
            get { return (double)GetValue(MinGainProperty); }
            set { SetValue(MinGainProperty, value); }
        }
        public static readonly DependencyProperty MinGainProperty =
            DependencyProperty.Register("MinGain", typeof(double), typeof(VxProtectionMeterElement),
            new PropertyMetadata(0.0, OnMinGainChanged));

        private static void OnMinGainChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VxProtectionMeterElement el = (VxProtectionMeterElement)d;
            el._minGain = (double)e.NewValue;
            // With equal MinGain and MaxGain the range is 0, but MeterChanged then only reaches
            // values above MaxGain and fills the full height, so it never divides by it.
            el._gainRange = el._maxGain - el._minGain;
        }

        public double MaxGain
        {
            get { return (double)GetValue(MaxGainProperty); }
            set { SetValue(MaxGainProperty, value); }
        }

        public static readonly DependencyProperty MaxGainProperty =
            DependencyProperty.Register("MaxGain", typeof(double), typeof(VxProtectionMeterElement),
                new PropertyMetadata(0.0, OnMaxGainChanged));

        private static void OnMaxGainChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VxProtectionMeterElement el = (VxProtectionMeterElement)d;
            el._maxGain = (double)e.NewValue;
            el._gainRange = el._maxGain - el._minGain;
        }

        public Brush BackgroundBrush
        {
            get { return (Brush)GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }
        public static readonly DependencyProperty BackgroundBrushProperty =
            DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(VxProtectionMeterElement),
                new FrameworkPropertyMetadata(DefaultBrushes.BackgroundBrush,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnBackgroundBorderBrushChanged, CoerceBackgrounBrush));
        private static object CoerceBackgrounBrush(DependencyObject d, object baseValue)
        {
            return baseValue;
        }

        private static void OnBackgroundBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VxProtectionMeterElement me = (VxProtectionMeterElement)d;
            Brush brush = (Brush)e.NewValue;
            me.ConfigureBackgroundVisual(brush);
        }

        private void ConfigureBackgroundVisual(Brush brush)
        {
            // Removes the old background visual first so at most one is in the collection.
            if (this._drawBackgound)
            {
                this._drawBackgound = false;
                this._visualChildren.Remove(this._backgroundVisual);
            }

            // Only null or the shared Brushes.Transparent instance counts as no color; other
            // transparent brushes still get a visual.
            bool hasColor = brush is not null && brush != Brushes.Transparent;
            if (hasColor)
            {
                this._backgroundVisual = new DrawingVisual();
                // Index 0 puts the background before the meter visual, so it draws underneath.
                this._visualChildren.Insert(0, this._backgroundVisual);
                this._drawBackgound = true;
            }
            else
            {
                this._drawBackgound = false;
                this._backgroundVisual = null;
            }
            RedrawBackground();
        }

        private static void MeterLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VxProtectionMeterElement me = null;
            try
            {
                me = (VxProtectionMeterElement)d;
                // Detaches from the old meter first, then CheckObservance attaches to the new one
                // only if the element is visible; failures go to debug output instead of being
                // thrown.
                if (e.OldValue is ISmoothedMeterLevel oV)
                {
                    oV.Changed -= me.MeterChanged;
                    me._isObserving = false;
                }
                if (e.NewValue is ISmoothedMeterLevel v)
                {
                    me.CheckObservance();
                }
            }
            catch
            {
                Debug.WriteLine($"{nameof(VxProtectionMeterElement)}[{me?.Name}] Unable to register to {nameof(ISmoothedMeterLevel)}");
            }
        }

        private bool _isObserving;

        private void MeterChanged(object sender, SmoothedValueChangedEventArgs e)
        {
            if (e.Value <= _minGain && _isTriggered)
            {
                _isTriggered = false;
                this.Dispatcher.BeginInvoke(() =>
                {
                    using (var dc = _drawingVisual.RenderOpen())
                    {
                        // A zero-height transparent rectangle replaces the previous bar content.
                        dc.DrawRectangle(Brushes.Transparent, null, new Rect(0.0, 0.0, this.ActualWidth, 0));
                    }
                }, DispatcherPriority.Render);
            }
            else if (e.Value > _minGain)
            {
                _isTriggered = true;

                // The bar height is the offset from MinGain divided by the range; with a range of
                // 0 to 12, a level of 6 fills half the height, and anything above MaxGain fills all of it.
                double cHeight = e.Value > _maxGain ? this.ActualHeight : this.ActualHeight * ((e.Value - _minGain) / _gainRange);
                // cHeight is fixed now, but ActualWidth is read when the queued callback runs; the
                // bar grows from the top edge down.
                this.Dispatcher.BeginInvoke(() =>
                {
                    using (var dc = _drawingVisual.RenderOpen())
                    {
                        dc.DrawRectangle(_meterBrush, null, new Rect(0.0, 0.0, this.ActualWidth, cHeight));
                    }
                }, DispatcherPriority.Render);
            }
        }

        #region Layout & Visuals

        protected override int VisualChildrenCount { get => _visualChildren.Count; }
        protected override Visual GetVisualChild(int index)
        {
            return _visualChildren[index];
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // The meter bar is not redrawn here; it changes only on the next level update.
            var physicalBounds = new Rect(0.0, 0.0, this.ActualWidth, this.ActualHeight);
            var shapesProvider = new PixelAlignedShapesProvider();
            _rectangle = shapesProvider.GetRect(this, physicalBounds);
            _isRectangleEmpty = _rectangle.IsEmpty;
            RedrawBackground();
            base.OnRenderSizeChanged(sizeInfo);
        }

        private void RedrawBackground()
        {
            if (!_drawBackgound || _isRectangleEmpty)
                return;

            // The local copy makes the callback draw into the visual current at queue time even if
            // ConfigureBackgroundVisual replaces the field first; BackgroundBrush and _rectangle
            // are read when it runs.
            var backgroundVisual = _backgroundVisual;
            this.Dispatcher.BeginInvoke(() =>
            {
                using (var dc = backgroundVisual.RenderOpen())
                {
                    dc.DrawRectangle(this.BackgroundBrush, null, _rectangle);
                }
            }, DispatcherPriority.Render);
        }
        #endregion Layout & Visuals
    }
}
