/*
 * Draws a vertical gain bar whose height follows an ISmoothedMeterLevel. While the element is
 * loaded and visible it subscribes to the level's Changed event, maps each value between MinGain
 * and MaxGain to a height measured up from the bottom of a pixel-aligned rectangle, and repaints a
 * DrawingVisual through the dispatcher at Render priority. Setting IsClipping fills the area red
 * and ignores level updates until clipping clears. An optional background visual, drawn with
 * BackgroundBrush, sits below the bar. Each render size change rebuilds the bar brush and the
 * drawing rectangle used by every draw.
 */
using Daltetia.Controls;
using Daltetia.Host.Infrastructure;
using Daltetia.Styles;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;


namespace Daltetia.TuneDriveModules.Explorer.Module.Controls
{
    
    public sealed class GainMeterElement : FrameworkElement
    {
        /// <summary>
        /// Changes go through MeterLevelChanged, which moves the Changed subscription from the old
        /// source to the new one.
        /// </summary>
        public static readonly DependencyProperty SmoothedMeterLevelProperty =
            DependencyProperty.Register(
                "SmoothedMeterLevel",
                typeof(ISmoothedMeterLevel),
                typeof(GainMeterElement),
                new PropertyMetadata(null, MeterLevelChanged));


        /// <summary>
        /// MinGain and MaxGain are copied into fields, along with their difference, so the
        /// per-update MeterChanged avoids GetValue calls. Both default to 0, which gives a range of
        /// 0 until they are set.
        /// </summary>
        public static readonly DependencyProperty MinGainProperty =
                DependencyProperty.Register("MinGain",
                typeof(double),
                typeof(GainMeterElement),
                new PropertyMetadata(0.0, new PropertyChangedCallback(OnMinGainChanged)));
                                       

        public static readonly DependencyProperty MaxGainProperty =
               DependencyProperty.Register("MaxGain",
               typeof(double),
               typeof(GainMeterElement),
               new PropertyMetadata(0.0, new PropertyChangedCallback(OnMaxGainChanged)));

        public static readonly DependencyProperty IsClippingProperty =
                DependencyProperty.Register("IsClipping",
                typeof(bool),
                typeof(GainMeterElement),
                new PropertyMetadata(false, OnClippingChanged));


       
        /// <summary>
        /// The coerce callback returns the value unchanged. The change callback rebuilds the
        /// background visual, or removes it for null or Transparent.
        /// </summary>
        public static readonly DependencyProperty BackgroundBrushProperty =
                DependencyProperty.Register(
                     "BackgroundBrush",
                     typeof(Brush),
                     typeof(GainMeterElement),
                     new FrameworkPropertyMetadata(
                         DefaultBrushes.BackgroundBrush,
                         FrameworkPropertyMetadataOptions.AffectsRender, 
                         new PropertyChangedCallback(OnBackgroundBorderBrushChanged), 
                         new CoerceValueCallback(CoerceBackgrounBrush)));


        /// <summary>
        /// MaxGain minus MinGain, recomputed whenever either bound changes; e.g. MinGain -60 and
        /// MaxGain 6 give 66.
        /// </summary>
        double _gainRange;
        double _minGain;
        double _maxGain;

        Brush _brush;
        /// <summary>
        /// The bar visual. _visualChildren holds it, preceded by the background visual at index 0
        /// when one exists, so the bar renders on top.
        /// </summary>
        readonly DrawingVisual _drawingVisual ;
        readonly VisualCollection _visualChildren;

        public GainMeterElement()
        {
            IsHitTestVisible = true;
            UseLayoutRounding = true;
            SnapsToDevicePixels = true;

            _drawingVisual= new DrawingVisual();
            _visualChildren = new VisualCollection(this) { _drawingVisual };

            Opacity = 0.75;

            // A registered default value never raises its change callback, so the background for
            // the default brush has to be built here.
            ConfigureBackgroundVisual(DefaultBrushes.BackgroundBrush);


            // Subscription to the meter follows load and visibility, so hidden or unloaded meters
            // receive no updates.
            Loaded += Element_Loaded;
            Unloaded += Element_Unloaded;
            IsVisibleChanged += Element_IsVisibleChanged;
        }

        /// <summary>
        /// _isObserving keeps the handler attached at most once: subscribe when visible and not yet
        /// observing, unsubscribe when hidden while observing. With no source set, nothing changes.
        /// </summary>
        void CheckObservance()
        {
            if (SmoothedMeterLevel != null)
            {
                if (IsVisible && !_isObserving)
                {
                    _isObserving = true;
                    SmoothedMeterLevel.Changed += MeterChanged;
                }
                else if (!IsVisible && _isObserving)
                {
                    _isObserving = false;
                    SmoothedMeterLevel.Changed -= MeterChanged;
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
        /// Unsubscribes and clears the flag, so a later Loaded can subscribe again through
        /// CheckObservance.
        /// </summary>
        void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            if (SmoothedMeterLevel != null)
            {
                Console.WriteLine(Name + " -> Unsubscribing meter changes (Unloaded event)");
                SmoothedMeterLevel.Changed -= MeterChanged;
                _isObserving = false;
            }
        }

        public ISmoothedMeterLevel SmoothedMeterLevel
        {
            get
            {
                return (ISmoothedMeterLevel)GetValue(SmoothedMeterLevelProperty);
            }
            set
            {
                SetValue(SmoothedMeterLevelProperty, value);
            }
        }

        public double MinGain
        {
            get
            {
                return (double)GetValue(MinGainProperty);
            }
            set
            {
                SetValue(MinGainProperty, value);
            }
        }

        private static void OnMinGainChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GainMeterElement elem = (GainMeterElement)d;
            elem._minGain = (double)(e.NewValue);
            elem._gainRange = elem._maxGain - elem._minGain;
        }

        private static void OnMaxGainChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GainMeterElement elem = (GainMeterElement)d;
            elem._maxGain = (double)(e.NewValue);
            elem._gainRange = elem._maxGain - elem._minGain;
        }

        public double MaxGain
        {
            get
            {
                return (double)GetValue(MaxGainProperty);
            }
            set
            {
                SetValue(MaxGainProperty, value);
            }
        }

        /// <summary>
        /// Detaches from the old source and clears the flag, then lets CheckObservance subscribe to
        /// the new one only if the element is visible. Any exception raised during this is caught
        /// and the callback simply returns.
        /// </summary>
        private static void MeterLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GainMeterElement element = null;
            try
            {
                element = (GainMeterElement)d;

                //support for events re-use
                //unsubscribe if we had an old, subscribe if we got a new one
                var oldModel = e.OldValue as ISmoothedMeterLevel;
                if (oldModel != null)
                {
                    if (oldModel != null)
                    {
                        oldModel.Changed -= element.MeterChanged;
                        element._isObserving = false;
                    }
                }



                var newModel = e.NewValue as ISmoothedMeterLevel;
                if (newModel != null)
                {
                    if (newModel != null)
                    {
                        element.CheckObservance();
                    }
                }
            }
            catch
            {
                return;
            }
        }

        public bool IsClipping
        {
            get
            {
                return (bool)GetValue(IsClippingProperty);
            }
            set
            {
                SetValue(IsClippingProperty, value);
            }
        }

        private static void OnClippingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GainMeterElement elem = (GainMeterElement)d;
            if((bool)e.NewValue)
                elem.ShowClipped();
            else
                elem.ShowUnClipped();
        }

        /// <summary>
        /// Acts only on a change from clipped to not clipped. It redraws the bar with zero height,
        /// so the bar stays empty until the next level update.
        /// </summary>
        private void ShowUnClipped()
        {
           
                if (_isClipping)
                {
                    _isClipping = false;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        using (var dc = _drawingVisual.RenderOpen())
                        {
                            dc.DrawRectangle(
                                _brush,
                                null,
                                new Rect(0, 0, _rectangle.Width, 0)
                                );
                        }
                    }), DispatcherPriority.Render);
                }              
        }

        /// <summary>
        /// Acts only on a change from not clipped to clipped. It fills the whole rectangle red, and
        /// that fill stays because MeterChanged returns early while _isClipping is set.
        /// </summary>
        private void ShowClipped()
        {          
            if (!_isClipping)
            {
                _isClipping = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    using (var dc = _drawingVisual.RenderOpen())
                    {
                        dc.DrawRectangle(
                            Brushes.Red,
                            null,
                            _rectangle
                            );
                    }
                }), DispatcherPriority.Render);
            }
        }

        //optimization - don't update if we are clipping!   
        bool _isClipping;

        //used to control the background rendering.
        bool _drawBackgound;

        //background stuff
        DrawingVisual _backgroundVisual;        

        //drawing area
        Rect _rectangle;

        //not to redraw if empty
        bool _isRectangleEmpty;  

        /// <summary>
        /// Converts a level into a bar height. Example: MinGain -60, MaxGain 0, a range of 60 and a
        /// height of 100; a value of -30 gives (30/60)*100 = 50, drawn at y=50 with height 50.
        /// Values at or above MaxGain fill the full height, and values at or below MinGain draw
        /// nothing.
        /// </summary>
        private void MeterChanged(object sender, SmoothedValueChangedEventArgs e)
        {
            if (_isClipping)
                return;
            
            double val = 0.0;
            if(e.Value > _minGain && e.Value < _maxGain)
            {
                val = Math.Abs(((e.Value - _minGain)/_gainRange) * _rectangle.Height);
            }
            else if(e.Value >= _maxGain)
            {
                val = _rectangle.Height;
            }
            else
            {
                val = 0.0;
            }

            // The rectangle is anchored at the bottom edge and built before queuing, so the queued
            // draw uses this update's size and value.
            var myRect = new Rect(0, _rectangle.Height-val, _rectangle.Width, val);

            // The draw is queued on the element's dispatcher, so the visual is only opened on its
            // own thread no matter which thread raised Changed.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                using (var dc = _drawingVisual.RenderOpen())
                {
                    dc.DrawRectangle(
                        _brush,
                        null,
                        myRect
                        );
                }
            }), DispatcherPriority.Render);                     
        }

        bool _isObserving;


        /// <summary>
        /// These two overrides expose _visualChildren to WPF; without them neither the bar nor the
        /// background would render.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return _visualChildren.Count;
            }
        }


        protected override Visual GetVisualChild(int index)
        {
            return _visualChildren[index];
        }

        /// <summary>
        /// Rebuilds the bar brush for the new size and freezes it, snaps the drawing rectangle to
        /// device pixels, and records whether that rectangle is empty before redrawing the
        /// background.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            var maker = new GainMeterBackgroundBrushFactory();
            _brush = maker.Create(sizeInfo.NewSize);
            _brush.Freeze();

            var calc = new PixelAlignedShapesProvider();
            var rawRec = new Rect(0.0, 0.0, ActualWidth, ActualHeight);
            _rectangle = calc.GetRect(this, rawRec);

            _isRectangleEmpty = _rectangle.IsEmpty;

            RedrawBackground();
            
            base.OnRenderSizeChanged(sizeInfo);
        }

        //background implementation
        public Brush BackgroundBrush
        {
            get
            {
                return (Brush)GetValue(BackgroundBrushProperty);
            }
            set
            {
                SetValue(BackgroundBrushProperty, value);
            }
        }

        static object CoerceBackgrounBrush(DependencyObject d, object baseValue)
        {
            return baseValue;
        }

        private static void OnBackgroundBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ff = (GainMeterElement)d;
            var newBrush = (Brush)e.NewValue;
            ff.ConfigureBackgroundVisual(newBrush);
        }

        /// <summary>
        /// Drops any existing background visual, then inserts a new one at index 0 only for a
        /// non-null brush other than Transparent, keeping the background below the bar.
        /// </summary>
        private void ConfigureBackgroundVisual(Brush brush)
        {
            if (_drawBackgound)
            {
                _drawBackgound = false;
                _visualChildren.Remove(_backgroundVisual);
            }

            var drawBackground = brush is object && brush != Brushes.Transparent;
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
            RedrawBackground();

        }

        /// <summary>
        /// Skips drawing when there is no background or the rectangle is empty. The visual is
        /// copied to a local so the queued draw paints the one current at queue time, while
        /// BackgroundBrush and _rectangle are read when the draw runs.
        /// </summary>
        private void RedrawBackground()
        {
            if (!_drawBackgound || _isRectangleEmpty)
                return;

            var backgroundVisual = _backgroundVisual;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                using (var dc = backgroundVisual.RenderOpen())
                {
                    dc.DrawRectangle(
                        BackgroundBrush,
                        null,
                        _rectangle
                        );
                }
            }), DispatcherPriority.Render);           
        }
    }
}
