/*
 * Shows an indicator whose state comes from an IProtectionMeterObserver's events rather than a
 * property: Active paints OnBrush and Inactive paints OffBrush into one DrawingVisual at Render
 * priority. The element subscribes only while visible, through CheckObservance, and drops the
 * subscription when hidden, unloaded or given a new observer. After subscribing, and after each
 * resize while visible, it calls Emit so the current state is drawn at the current size.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Daltetia.Host.Infrastructure;

namespace Daltetia.Controls
{
    public sealed class ProtectionLEDElement : FrameworkElement
    {
        public static readonly DependencyProperty OnBrushProperty = DependencyProperty.Register("OnBrush", typeof(Brush), typeof(ProtectionLEDElement), new PropertyMetadata(DefaultBrushes.ProtectionLEDBrush));
        public static readonly DependencyProperty OffBrushProperty = DependencyProperty.Register("OffBrush", typeof(Brush), typeof(ProtectionLEDElement), new PropertyMetadata(DefaultBrushes.BackgroundBrush));
        public static readonly DependencyProperty ObserverProperty = DependencyProperty.Register("Observer", typeof(IProtectionMeterObserver), typeof(ProtectionLEDElement), new PropertyMetadata(null, ObserverChanged));

        private readonly DrawingVisual _ledVisual;
        private readonly VisualCollection _visualChildren;
        private Rect _rectangle;
        /// <summary>
        /// True while the Active and Inactive handlers are attached to the current Observer.
        /// </summary>
        private bool _isObserving;

        public ProtectionLEDElement()
        {
            _ledVisual = new DrawingVisual();
            _visualChildren = new VisualCollection(this) { _ledVisual };

            this.SnapsToDevicePixels = true;
            this.UseLayoutRounding = true;
            this.IsHitTestVisible = true;

            this.IsVisibleChanged += this.Element_IsVisibleChanged;
            this.Unloaded += this.Element_Unloaded;
            this.Loaded += this.Element_Loaded;
        }

        private void CheckObservance()
        {
            if (this.Observer != null)
            {
                // Subscribes on becoming visible and unsubscribes on becoming hidden. With no
                // Observer nothing happens, and a later Observer assignment calls this again.
                if (this.IsVisible & !_isObserving)
                {
                    _isObserving = true;
                    this.Observer.Active += this.Observer_Active;
                    this.Observer.Inactive += this.Observer_Inactive;
                    this.Observer.Emit();
                }
                else if (!this.IsVisible & _isObserving)
                {
                    _isObserving = false;
                    this.Observer.Active -= this.Observer_Active;
                    this.Observer.Inactive -= this.Observer_Inactive;
                }
            }
        }

        private void Element_Loaded(object sender, RoutedEventArgs e)
        {
            // The off state is queued first, with null arguments the handler ignores, so the LED
            // shows OffBrush until the observer reports.
            this.Observer_Inactive(null, null);
            this.CheckObservance();
        }

        private void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading detaches regardless of the flag and resets it, so a later Loaded or
            // visibility change subscribes afresh.
            if (this.Observer != null)
            {
                _isObserving = false;
                this.Observer.Active -= this.Observer_Active;
                this.Observer.Inactive -= this.Observer_Inactive;
            }
        }

        private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.CheckObservance();
        }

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

        public IProtectionMeterObserver Observer
        {
            get { return (IProtectionMeterObserver)this.GetValue(ObserverProperty); }
            set { this.SetValue(ObserverProperty, value); }
        }

        private static void ObserverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Any exception raised while switching observers is caught and discarded, so setting
            // the property does not throw from here.
            try
            {
                ProtectionLEDElement element = (ProtectionLEDElement)d;
                IProtectionMeterObserver oldValue = e.OldValue as IProtectionMeterObserver;
                // Detaching from the old observer and clearing the flag lets CheckObservance
                // attach to the new one. A null new value leaves the element unsubscribed.
                if (oldValue != null && oldValue != null)
                {
                    oldValue.Active -= element.Observer_Active;
                    oldValue.Inactive -= element.Observer_Inactive;
                    element._isObserving = false;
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

        /// <summary>
        /// The event arguments are unused. The lambda reads OffBrush and _rectangle when it runs.
        /// </summary>
        private void Observer_Inactive(object sender, EventArgs e)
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
        /// Only the arrival of an Active event matters here. Unlike in the meter, its arguments are
        /// not read.
        /// </summary>
        private void Observer_Active(object sender, ActiveProtectionChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    using (DrawingContext dc = _ledVisual.RenderOpen())
                    {
                        dc.DrawRectangle(this.OnBrush, null, new Rect(0, 0, _rectangle.Width, _rectangle.Height));
                    }
                }), DispatcherPriority.Render);
        }

        protected override int VisualChildrenCount => _visualChildren.Count;

        protected override Visual GetVisualChild(int index) => _visualChildren[index];

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Asking the observer to Emit redraws the current state at the new size, but only
            // while visible.
            _rectangle = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
            if (this.IsVisible)
            {
                this.Observer?.Emit();
            }
         }
    }
}
