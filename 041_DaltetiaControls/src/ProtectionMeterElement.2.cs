/*
 * Draws a protection level bar: each Active event from the IProtectionMeterObserver carries a
 * Ratio, and a bar that fraction of the element's height is painted from the top in a fixed red
 * brush. Inactive clears it. An optional background visual fills the same half-pixel-aligned
 * rectangle with BackgroundBrush. Subscription follows the visible-only pattern of the LED, with
 * _observing preventing double attachment. Drawing is queued at Render priority and reads
 * _rectangle, which each size change recomputes through PixelAlignedShapesProvider.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Daltetia.Host.Infrastructure;

namespace Daltetia.Controls
{
    public sealed class ProtectionMeterElement : FrameworkElement
    {
        public static readonly DependencyProperty ObserverProperty = DependencyProperty.Register("Observer", typeof(IProtectionMeterObserver), typeof(ProtectionMeterElement), new PropertyMetadata(null, OnObserverChanged));

        /// <summary>
        /// AffectsRender only invalidates the element's own rendering, while content lives in child
        /// visuals, so the change callback rebuilds the background visual.
        /// </summary>
        public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(ProtectionMeterElement), new FrameworkPropertyMetadata(DefaultBrushes.BackgroundBrush, FrameworkPropertyMetadataOptions.AffectsRender, OnBackgroundBorderBrushChanged, CoerceBackgrounBrush));

        /// <summary>
        /// True exactly while _backgroundVisual is in _visualChildren.
        /// </summary>
        private bool _drawBackgound;
        private DrawingVisual _backgroundVisual;
        private Rect _rectangle;
        private bool _isRectangleEmpty;
        private bool _observing;
        /// <summary>
        /// Fixed meter fill from DefaultBrushes, not exposed as a property.
        /// </summary>
        private readonly Brush _meterBrush;
        private readonly DrawingVisual _meterLevelVisual;
        private readonly VisualCollection _visualChildren;

        public ProtectionMeterElement()
        {
            this.IsHitTestVisible = true;
            this.UseLayoutRounding = true;
            this.SnapsToDevicePixels = true;

            _meterBrush = DefaultBrushes.ProtectionMeterBrush;
            _meterLevelVisual = new DrawingVisual();
            // The background visual is inserted before the meter visual, so it is drawn first,
            // underneath the meter level.
            _visualChildren = new VisualCollection(this) { _meterLevelVisual };

            // Property-changed callbacks don't run for the default value, so the default
            // background visual is set up explicitly here.
            this.ConfigureBackgroundVisual(DefaultBrushes.BackgroundBrush);

            this.IsVisibleChanged += this.Element_IsVisibleChanged;
            this.Unloaded += this.Element_Unloaded;
            this.Loaded += this.Element_Loaded;
        }

        private void CheckObservance()
        {
            if (this.Observer != null)
            {
                // Emit runs after the handlers are attached, as in ProtectionLEDElement,
                // so the state emitted at that moment reaches this element.
                if (this.IsVisible && !_observing)
                {
                    _observing = true;
                    this.Observer.Inactive += this.Observer_Inactive;
                    this.Observer.Active += this.Observer_Active;
                    this.Observer.Emit();
                }
                else if (_observing && !this.IsVisible)
                {
                    _observing = false;
                    this.Observer.Inactive -= this.Observer_Inactive;
                    this.Observer.Active -= this.Observer_Active;
                }
            }
        }

        private void Element_Loaded(object sender, RoutedEventArgs e)
        {
            this.CheckObservance();
        }

        private void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.Observer != null)
            {
                // Unloading detaches regardless of _observing, so the next Loaded or visibility
                // change subscribes again.
                _observing = false;
                this.Observer.Inactive -= this.Observer_Inactive;
                this.Observer.Active -= this.Observer_Active;
            }
        }

        private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.CheckObservance();
        }

        public IProtectionMeterObserver Observer
        {
            get { return (IProtectionMeterObserver)this.GetValue(ObserverProperty); }
            set { this.SetValue(ObserverProperty, value); }
        }

        public Brush BackgroundBrush
        {
            get { return (Brush)this.GetValue(BackgroundBrushProperty); }
            set { this.SetValue(BackgroundBrushProperty, value); }
        }

        private static object CoerceBackgrounBrush(DependencyObject d, object baseValue)
        {
            // Returns the value unchanged, so every brush, including null, is accepted.
            return baseValue;
        }

        private static void OnBackgroundBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProtectionMeterElement element = (ProtectionMeterElement)d;
            Brush newValue = (Brush)e.NewValue;
            element.ConfigureBackgroundVisual(newValue);
        }

        private void ConfigureBackgroundVisual(Brush brush)
        {
            // Each call discards the old background visual and, when the brush is drawable, builds
            // a fresh one.
            if (_drawBackgound)
            {
                _drawBackgound = false;
                _visualChildren.Remove(_backgroundVisual);
            }

            // The comparison is by reference, so only the shared Brushes.Transparent instance
            // counts as transparent. Any other brush, including a separately created transparent
            // one, gets a visual.
            bool drawBackground = brush != null && brush != Brushes.Transparent;
            if (drawBackground)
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

            this.RedrawBackground();
        }

        private static void OnObserverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ProtectionMeterElement element = (ProtectionMeterElement)d;
                IProtectionMeterObserver oldValue = e.OldValue as IProtectionMeterObserver;
                // Detaching from the old observer and clearing _observing lets CheckObservance
                // subscribe the new one. Any exception here is caught and discarded.
                if (oldValue != null && oldValue != null)
                {
                    element._observing = false;
                    oldValue.Inactive -= element.Observer_Inactive;
                    oldValue.Active -= element.Observer_Active;
                }

                IProtectionMeterObserver newValue = e.NewValue as IProtectionMeterObserver;
                if (newValue != null && newValue != null)
                {
                    element.CheckObservance();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Observer_Active(object sender, ActiveProtectionChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // For example, a 100 DIP tall element at 150% scale gives _rectangle a top of
                    // 0.333 and a height of 99.667, so Ratio 0.5 draws a bar 49.83 tall from the
                    // top. Only negative products are clamped, to zero height.
                    double meterHeight = Math.Max(0, _rectangle.Height * e.Ratio);
                    using (DrawingContext dc = _meterLevelVisual.RenderOpen())
                    {
                        dc.DrawRectangle(_meterBrush, null, new Rect(_rectangle.Left, _rectangle.Top, _rectangle.Width, meterHeight));
                    }
                }), DispatcherPriority.Render);
        }

        private void Observer_Inactive(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    using (DrawingContext dc = _meterLevelVisual.RenderOpen())
                    {
                        // A zero-size transparent rectangle replaces the previous content, so the
                        // bar disappears.
                        dc.DrawRectangle(Brushes.Transparent, null, new Rect(_rectangle.Left, _rectangle.Top, 0, 0));
                    }
                }), DispatcherPriority.Render);
        }

        protected override int VisualChildrenCount => _visualChildren.Count;

        protected override Visual GetVisualChild(int index) => _visualChildren[index];

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Every size change recomputes the aligned rectangle and repaints the background. The
            // meter bar itself is redrawn only on the next observer event.
            Rect inflatedRectangle = new Rect(0d, 0d, this.ActualWidth, this.ActualHeight);

            PixelAlignedShapesProvider provider = new PixelAlignedShapesProvider();
            _rectangle = provider.GetRect(this, inflatedRectangle);
            _isRectangleEmpty = _rectangle.IsEmpty;

            this.RedrawBackground();

            base.OnRenderSizeChanged(sizeInfo);
        }

        private void RedrawBackground()
        {
            if (!_drawBackgound || _isRectangleEmpty)
            {
                return;
            }

            // The visual is captured now, so if ConfigureBackgroundVisual replaces or nulls the
            // field before the callback runs, the lambda still draws into the visual it was queued
            // for. BackgroundBrush and _rectangle are read when it runs.
            var backgroundVisual = _backgroundVisual;
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    using (DrawingContext dc = backgroundVisual.RenderOpen())
                    {
                        dc.DrawRectangle(this.BackgroundBrush, null, _rectangle);
                    }
                }), DispatcherPriority.Render);
        }
    }
}
