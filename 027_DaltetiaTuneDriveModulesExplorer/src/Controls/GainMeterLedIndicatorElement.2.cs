/*
 * Shows a single LED-style indicator that fills its whole area with a color chosen from the
 * current meter level. The green and yellow upper limits are derived from MinGain and MaxGain
 * using offsets from GainMeterBackgroundBrushFactory; values past them show orange, and values at
 * or below MinGain show the default background brush. It subscribes to the level's Changed event
 * only while loaded and visible, tracking this in _isObserving. It remembers the band last drawn
 * so only band changes cause a repaint, which is queued on the dispatcher.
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
    public sealed class GainMeterLedIndicatorElement : FrameworkElement
    {
        public static readonly DependencyProperty SmoothedMeterLevelProperty =
            DependencyProperty.Register(
                "SmoothedMeterLevel",
                typeof(ISmoothedMeterLevel),
                typeof(GainMeterLedIndicatorElement),
                new PropertyMetadata(null, MeterLevelChanged));


        /// <summary>
        /// MinGain and MaxGain share one callback, so changing either bound recomputes every
        /// threshold.
        /// </summary>
        public static readonly DependencyProperty MinGainProperty =
                DependencyProperty.Register("MinGain",
                typeof(double),
                typeof(GainMeterLedIndicatorElement),
                new PropertyMetadata(0.0, new PropertyChangedCallback(OnComputeColorRange)));


        public static readonly DependencyProperty MaxGainProperty =
               DependencyProperty.Register("MaxGain",
               typeof(double),
               typeof(GainMeterLedIndicatorElement),
               new PropertyMetadata(0.0, new PropertyChangedCallback(OnComputeColorRange)));


        double _greenUpperLimit;
        double _yellowUpperLimit;
        double _minGain;
        double _maxGain;
        /// <summary>
        /// Equal to _yellowUpperLimit, so every value at or above the green limit falls in either
        /// the yellow band or the orange band.
        /// </summary>
        double _orangeTriggerPoint;
        VisualState _visualState;

        Rect _ledRectangle;

        /// <summary>
        /// Band last drawn, used to skip repeated draws while the level stays within one band.
        /// </summary>
        enum VisualState
        {
            NonActive = 0,
            Green = 1,
            Yellow = 2,
            Orange = 3
        }

        /// <summary>
        /// Brushes are frozen once and reused for every draw, which avoids building a brush per
        /// meter update.
        /// </summary>
        public GainMeterLedIndicatorElement()
        {
            _visualState = VisualState.NonActive;
            _greenBrush = new SolidColorBrush(Colors.LimeGreen);
            _greenBrush.Freeze();
            _orangeBrush = new SolidColorBrush(Colors.Orange);
            _orangeBrush.Freeze();
            _yellowBrush = new SolidColorBrush(Colors.Yellow);
            _yellowBrush.Freeze();
            _clippedBrush = new SolidColorBrush(Colors.Red);
            _clippedBrush.Freeze();
            _nonActiveBrush = DefaultBrushes.BackgroundBrush;

            _drawingVisual= new DrawingVisual();
            _visualChildren = new VisualCollection(this) { _drawingVisual };

            Loaded += Element_Loaded;
            Unloaded += Element_Unloaded;
            IsVisibleChanged += Element_IsVisibleChanged;
        }

        void ShowNonActive()
        {
            _visualState = VisualState.NonActive;
            Draw(_nonActiveBrush);
        }

        void Element_Loaded(object sender, RoutedEventArgs e)
        {
            CheckObservance();
        }

        /// <summary>
        /// Subscribes when a source exists, the element is visible and it is not already observing,
        /// first painting the inactive state so no stale color shows. It unsubscribes when it is
        /// observing but either the source is gone or the element is hidden.
        /// </summary>
        internal void CheckObservance()
        {
            bool canObserve = SmoothedMeterLevel is object;         
            if (!_isObserving && canObserve && IsVisible)
            {
                _isObserving = true;
                ShowNonActive();
                SmoothedMeterLevel.Changed += MeterChanged;
            }
            else if (_isObserving && !(canObserve && IsVisible))
            {
                _isObserving = false;
                SmoothedMeterLevel.Changed -= MeterChanged;
            }
        }


        void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CheckObservance();
        }

        /// <summary>
        /// Unsubscribes on unload and clears the flag, so a later Loaded can subscribe again.
        /// </summary>
        void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            if (SmoothedMeterLevel != null)
            {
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

        private static void OnComputeColorRange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GainMeterLedIndicatorElement elem = (GainMeterLedIndicatorElement)d;
            elem.ComputeColorRange();
        }

        /// <summary>
        /// The green limit is min + LimeGreenOffset*range and the yellow limit adds
        /// YellowOffset*range to it. Example: MinGain -60 and MaxGain 0 give range 60 and a green
        /// limit of -60 + 60*LimeGreenOffset. With both bounds at their default of 0, all limits
        /// are 0.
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
        /// Unsubscribes from the old source, clears the flag and resets a visible LED to inactive,
        /// then lets CheckObservance attach to the new source.
        /// </summary>
        static void MeterLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {           
            GainMeterLedIndicatorElement element = (GainMeterLedIndicatorElement)d;
            //support for events re-use
                //unsubscribe if we had an old, subscribe if we got a new one
            var oldModel = e.OldValue as ISmoothedMeterLevel;
            if (oldModel is object)
            {
                if (oldModel is object)
                {
                    var oldLevel = (ISmoothedMeterLevel)(e.OldValue);
                    oldLevel.Changed -= element.MeterChanged;

                    element._isObserving = false;
                    
                    if (element.IsVisible)
                    {
                        element.ShowNonActive();
                    }
                }
            }

            var newModel = e.NewValue as ISmoothedMeterLevel;
            if (newModel is object)
            {
                if (newModel is object)
                {
                    element.CheckObservance();
                }
            }
            
        }

        readonly Brush _nonActiveBrush;
        readonly SolidColorBrush _clippedBrush;
        readonly SolidColorBrush _greenBrush;
        readonly SolidColorBrush _orangeBrush;
        readonly SolidColorBrush _yellowBrush;
        bool _isObserving;
        readonly DrawingVisual _drawingVisual;
        readonly VisualCollection _visualChildren;


        /// <summary>
        /// The bands are: above min and below green shows green; from green up to yellow shows
        /// yellow; at or above the orange trigger shows orange; anything else shows inactive. The
        /// inactive branch has no state check, so it repaints on every such value. With default
        /// bounds of 0, any positive value shows orange.
        /// </summary>
        private void MeterChanged(object sender, SmoothedValueChangedEventArgs e)
        {          
            if (e.Value > _minGain && e.Value < _greenUpperLimit)
            {
                if (_visualState == VisualState.Green)
                    return;

                _visualState = VisualState.Green;
               
                Draw(_greenBrush);              
            }
            else if (e.Value >= _greenUpperLimit && e.Value < _yellowUpperLimit)
            {
                if (_visualState == VisualState.Yellow)
                    return;
                _visualState = VisualState.Yellow;
               
                Draw(_yellowBrush);               
            }
            else if (e.Value >= _orangeTriggerPoint)
            {
                if (_visualState == VisualState.Orange)
                    return;
                _visualState = VisualState.Orange;
                
                Draw(_orangeBrush);
            }
            else
            {
                _visualState = VisualState.NonActive;
                Draw(_nonActiveBrush);
            }
        }

        /// <summary>
        /// Queues the fill on the element's dispatcher; _ledRectangle is read when the draw runs,
        /// not when it is queued.
        /// </summary>
        void Draw(Brush brush)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                using (var dc = _drawingVisual.RenderOpen())
                {
                    dc.DrawRectangle(
                        brush,
                        null,
                        _ledRectangle
                        );
                }
            }), DispatcherPriority.Render);
        }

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
        /// The LED covers the whole element. Before the first size pass the rectangle is the
        /// default zero-size Rect, so draws show nothing.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            _ledRectangle = new Rect(0.0, 0.0, ActualWidth, ActualHeight);
        }
    }
}
