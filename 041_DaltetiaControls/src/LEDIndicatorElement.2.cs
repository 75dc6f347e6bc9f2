/*
 * Renders an on/off indicator as one rectangle filling the element, painted with OnBrush when IsOn
 * is true and OffBrush otherwise, into a single DrawingVisual child. IsOn changes, loading,
 * visibility and size changes all lead to DrawOn or DrawOff, which queue the drawing on the
 * dispatcher at Render priority. The _isOnStateAltered flag records that a redraw is owed while
 * the element is hidden or unloaded, so it draws once on next becoming visible and clears the
 * flag.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace Daltetia.Controls
{
    public sealed class LEDIndicatorElement : FrameworkElement
    {
        public static readonly DependencyProperty OnBrushProperty = DependencyProperty.Register("OnBrush", typeof(Brush), typeof(LEDIndicatorElement), new PropertyMetadata(DefaultBrushes.ProtectionLEDBrush));
        public static readonly DependencyProperty OffBrushProperty = DependencyProperty.Register("OffBrush", typeof(Brush), typeof(LEDIndicatorElement), new PropertyMetadata(DefaultBrushes.BackgroundBrush));
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(LEDIndicatorElement), new PropertyMetadata(false, SetOnOffState));

        private readonly DrawingVisual _ledVisual;
        private readonly VisualCollection _visualChildren;
        /// <summary>
        /// True when the drawn state may be out of date. It starts true so the first visibility or
        /// size change draws.
        /// </summary>
        private bool _isOnStateAltered;
        /// <summary>
        /// Last render size. It stays 0 by 0 until the first size change, so draws queued earlier
        /// paint an empty rectangle.
        /// </summary>
        private Rect _rectangle;

        public LEDIndicatorElement()
        {
            _isOnStateAltered = true;
            _ledVisual = new DrawingVisual();
            _visualChildren = new VisualCollection(this)
                {
                    _ledVisual
                };

            this.IsHitTestVisible = true;
            this.SnapsToDevicePixels = true;
            this.UseLayoutRounding = true;

            this.IsVisibleChanged += this.Element_IsVisibleChanged;
            this.Unloaded += this.Element_Unloaded;
            this.Loaded += this.Element_Loaded;
        }

        private void Element_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded draws whenever the element is visible, regardless of the flag, and clears it.
            if (this.IsVisible)
            {
                _isOnStateAltered = false;
                if (this.IsOn)
                {
                    this.DrawOn();
                }
                else
                {
                    this.DrawOff();
                }
            }
        }

        private void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            // Marks a redraw as owed, so returning to the tree and becoming visible again
            // repaints.
            _isOnStateAltered = true;
        }

        private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to visible with a pending redraw draws. Turning hidden does nothing
            // and leaves the last drawing in place.
            if (this.IsVisible)
            {
                if (_isOnStateAltered)
                {
                    _isOnStateAltered = false;
                    if (this.IsOn)
                    {
                        this.DrawOn();
                    }
                    else
                    {
                        this.DrawOff();
                    }
                }
            }
        }

        private void DrawOn()
        {
            // The lambda reads OnBrush and _rectangle when it runs, so a size stored before then
            // is used. RenderOpen replaces the visual's previous content.
            this.Dispatcher.BeginInvoke(
              new Action(() =>
                  {
                      using (DrawingContext dc = _ledVisual.RenderOpen())
                      {
                          dc.DrawRectangle(this.OnBrush, null, new Rect(0, 0, _rectangle.Width, _rectangle.Height));
                      }

                  }), DispatcherPriority.Render);
        }

        private void DrawOff()
        {
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    using (DrawingContext dc = _ledVisual.RenderOpen())
                    {
                        dc.DrawRectangle(this.OffBrush, null, new Rect(0, 0, _rectangle.Width, _rectangle.Height));
                    }

                }), DispatcherPriority.Render);
        }

        /// <summary>
        /// Neither brush property has a change callback, so a new brush shows only after the next
        /// IsOn, load, visibility or size redraw.
        /// </summary>
        public Brush OnBrush
        {
            get { return (Brush)this.GetValue(OnBrushProperty); }
            set { this.SetValue(OnBrushProperty, value); }
        }

        public Brush OffBrush
        {
            get { return (Brush)this.GetValue(OffBrushProperty); }
            set { this.SetValue(OffBrushProperty, value); }
        }

        public bool IsOn
        {
            get { return (bool)this.GetValue(IsOnProperty); }
            set { this.SetValue(IsOnProperty, value); }
        }

        private static void SetOnOffState(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LEDIndicatorElement element = (LEDIndicatorElement)d;
            // The flag is set first and cleared only when visible, so a change made while hidden
            // is drawn when the element next becomes visible.
            element._isOnStateAltered = true;
            if (element.IsVisible)
            {
                element._isOnStateAltered = false;
                if (e.NewValue is bool localValue && localValue)
                {
                    element.DrawOn();
                }
                else
                {
                    element.DrawOff();
                }
            }
        }

        /// <summary>
        /// Exposing the collection lets WPF find and render the DrawingVisual, the only child
        /// added.
        /// </summary>
        protected override int VisualChildrenCount => _visualChildren.Count;

        protected override Visual GetVisualChild(int index) => _visualChildren[index];

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The size is stored even while hidden so a later draw uses it. A pending flag or any
            // width or height change triggers a redraw.
            _rectangle = new Rect(0, 0, sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);

            if (!this.IsVisible)
            {
                return;
            }

            if (_isOnStateAltered || sizeInfo.WidthChanged || sizeInfo.HeightChanged)
            {
                _isOnStateAltered = false;
                if (this.IsOn)
                {
                    this.DrawOn();
                }
                else
                {
                    this.DrawOff();
                }
            }
        }
    }
}
