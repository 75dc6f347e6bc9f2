/*
 * Runs a WPF drag handle for a crossover low-pass curve with horizontal or fixed movement. A curve
 * assigned through AssociatedCurve sets the range of both sliders from its supported-filters
 * cursor, and after that the right-hand slider or the mouse wheel changes that cursor's index. The
 * pressed ellipse is remembered by RestrictHorizontally and filled while the mouse is captured.
 * Loaded and Unloaded swap their own subscriptions, so each runs once per load cycle; together
 * they attach and detach the slider and capture handlers and remeasure
 * EmptyRegionCenterPointDistances.
 */
using Daltetia.Tune.Charting.Curves;
using Daltetia.Xml;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System;
using System.ComponentModel;

namespace Daltetia.Tune.Charting
{
    public partial class XoverLowPassDragHandle : UserControl, IDragHandleControl, INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// Assigned only by AssociatedCurve; the slider and wheel handlers dereference it without a
        /// null check.
        /// </summary>
        XOverLowPassFilterCurveViewModel _associatedCurve;
        Ellipse _filledEllisped;
        ParamQuadrant _quadrant;
        /// <summary>
        /// Guards both PropertyChanged accessors; readonly, so every add and remove locks the same
        /// object.
        /// </summary>
        readonly object _syncObject = new object();

        #endregion

        #region Events

        event PropertyChangedEventHandler _propertyChanged;

        #endregion

        #region Constructors

        public XoverLowPassDragHandle()
        {
            InitializeComponent();
            Loaded += DragHandle_Loaded;
            Unloaded += DragHandle_Unloaded;
            // Unloaded removes this subscription, and the next Loaded adds it back.
            IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
        }

        /// <summary>
        /// Waits for Loaded because ActualWidth and ActualHeight are zero before layout. It fires
        /// once and then unhooks itself; Unloaded hooks it again for the next load.
        /// </summary>
        private void DragHandle_Loaded(object sender, RoutedEventArgs e)
        {
            rhSlider.ValueChanged += RhSlider_ValueChanged;
            IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
            IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
            // Removing before adding keeps a single Unloaded subscription even though the
            // constructor already attached one.
            Unloaded -= DragHandle_Unloaded;
            Unloaded += DragHandle_Unloaded;
            // For example, column widths 40 (right) and 20 (centre) give X = 20 + 10 = 30, and row
            // heights 30 (top) and 10 (middle) give Y = 15 + 5 = 20.
            this.EmptyRegionCenterPointDistances = new Point((this.ColumnRight.ActualWidth / 2 + this.ColumnCenter.ActualWidth/2), (this.RowTop.ActualHeight / 2 + this.RowMiddle.ActualHeight/2));
                      
            Loaded -= DragHandle_Loaded;
        }

        public Point EmptyRegionCenterPointDistances
        {
            get;
            private set;
        }


        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                lock (_syncObject)
                {
                    _propertyChanged += value;
                }
            }
            remove
            {
                lock (_syncObject)
                {
                    _propertyChanged -= value;
                }
            }
        }


        public int CurrentQuadrantsBits
        {
            get; set;
        }


        public Movement Movement
        {
            get;
            private set;
        }


        void DragHandle_Unloaded(object sender, RoutedEventArgs e)
        {
            rhSlider.ValueChanged -= RhSlider_ValueChanged;
            // Re-arms Loaded with a single subscription, because Loaded removed itself after its
            // first run.
            Loaded -= DragHandle_Loaded;
            Loaded += DragHandle_Loaded;
            IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
            // Unloaded removes itself, and the next Loaded attaches it again, so the two keep
            // alternating.
            Unloaded -= DragHandle_Unloaded;
        }
        
        void DragHandle_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool isCaptured)
            {
                if (isCaptured)
                {
                    if (_filledEllisped != null)
                    {
                        _filledEllisped.Opacity = 1d;
                        // The fill takes the stroke brush, which AssociatedCurve set to the
                        // focused colour, at full opacity; if no ellipse has been pressed yet,
                        // nothing is drawn.
                        _filledEllisped.Fill = _filledEllisped.Stroke;
                    }
                }
                else
                {
                    if (_filledEllisped != null)
                    {
                        _filledEllisped.Fill = Brushes.Transparent;
                    }
                }
            }
        }
      
        /// <summary>
        /// Switches to Fixed and clears the fill of whichever ellipse was last pressed.
        /// </summary>
        void NoMovmentAllowed(object sender, MouseButtonEventArgs e)
        {
            this.Movement = Movement.Fixed;
            if (_filledEllisped != null)
            {
                _filledEllisped.Fill = Brushes.Transparent;
            }
        }
        

        void RestrictHorizontally(object sender, MouseButtonEventArgs e)
        {
            Movement = Movement.Horizontal;
            _filledEllisped = (Ellipse)sender;
        }

        void RhSlider_ValueChanged(object sender,RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast drops the fraction, so 4.5 becomes index 4.
            _associatedCurve.SupportedFiltersCursor.Index = (int)e.NewValue;
        }

        void VisibilityActivationRegion_MouseLeave(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(VisibilityActivationRegion);
            // Hiding only when the hit test finds nothing stops a move onto a child element from
            // hiding the handle.
            var hitTestResult = VisibilityActivationRegion.InputHitTest(position);

            if(hitTestResult == null)
            {
                this.Visibility = Visibility.Hidden;
            }
        }

        private void MouseWheelChanged(object sender, MouseWheelEventArgs e)
        {
            // A negative wheel delta calls MoveLeft(1); any other delta calls MoveRight(1). The
            // slider clamps the returned value to 0..LastIndex, and its change handler writes the
            // value back to the cursor's index.
            rhSlider.Value = e.Delta < 0 ? _associatedCurve.SupportedFiltersCursor.MoveLeft(1) : _associatedCurve.SupportedFiltersCursor.MoveRight(1);
        }



        public ResponseCurveBase AssociatedCurve
        {
            get
            {
                return _associatedCurve;
            }
            set
            {
                // A curve of another type throws InvalidCastException here. A null curve passes
                // the cast, but the LastIndex read below then throws.
                _associatedCurve = (XOverLowPassFilterCurveViewModel)value;
                this.DataContext = value;
                lhSlider.Minimum = 0;
                lhSlider.Maximum = _associatedCurve.SupportedFiltersCursor.LastIndex;
                rhSlider.Minimum = 0;
                // The maximum is set before Value so the current index is not clamped to the
                // previous range; for example, a LastIndex of 5 gives 0..5 on both sliders.
                rhSlider.Maximum =lhSlider.Maximum;
                rhSlider.Value = _associatedCurve.SupportedFiltersCursor.Index;
                HorizontalMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;

            }
        }

        public ParamQuadrant Quadrant
        {
            get
            {
                return _quadrant;
            }
            set
            {
                _quadrant = value;
                // Raised on each assignment, with no check that the value changed.
                _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quadrant)));
            }
        }

        #endregion
    }
}
