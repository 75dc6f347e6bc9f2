/*
 * Runs a WPF drag handle for a low-shelf curve. Assigning a curve sizes two sliders to the curve's
 * slope cursor, and after that the right-hand slider or the mouse wheel changes the cursor's
 * index. Mouse-button handlers record the pressed ellipse and the allowed Movement; the capture
 * handler fills that ellipse while the mouse is held and clears it on release. Loaded measures
 * grid rows and columns into EmptyRegionCenterPointDistances and attaches the slider handler,
 * which Unloaded detaches. Quadrant changes are announced through a PropertyChanged event whose
 * add and remove run under a lock.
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
    public partial class LowShelfCurveDragHandle : UserControl, IDragHandleControl, INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// Holds the ellipse passed to the last RestrictHorizontally, RestrictVertically or
        /// FreeMovement call, and stays null until one of them runs; the capture handler fills it
        /// or clears it.
        /// </summary>
        Ellipse _filledEllisped;
        /// <summary>
        /// Written only by the AssociatedCurve setter. Frequency, Gain and both slider handlers
        /// dereference it, so they throw until a curve is assigned.
        /// </summary>
        LowShelfEqCurveViewModel _associatedCurve;
        ParamQuadrant _quadrant;
        object _syncObject = new object();

        #endregion

        #region Events

        /// <summary>
        /// Backing delegate behind the public PropertyChanged accessors; Quadrant raises it with
        /// ?.Invoke, so nothing happens when no one is subscribed.
        /// </summary>
        event PropertyChangedEventHandler _propertyChanged;

        #endregion

        #region Constructors

        public LowShelfCurveDragHandle()
        {
            InitializeComponent();
            Loaded += DragHandle_Loaded;
            Unloaded += DragHandle_Unloaded;
            // Loaded removes and then re-adds this handler, so the first load still leaves one
            // subscription, and later loads restore the one that Unloaded removed.
            IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
        }

        /// <summary>
        /// Runs on each load, after layout has given the rows and columns their actual sizes.
        /// </summary>
        private void DragHandle_Loaded(object sender, RoutedEventArgs e)
        {
            rhSlider.ValueChanged += RhSlider_ValueChanged;
            // Half of each size is summed per axis. For example, ColumnRight 40 and ColumnCenter
            // 20 give X = 20 + 10 = 30; RowTop 30 and RowMiddle 10 give Y = 15 + 5 = 20.
            this.EmptyRegionCenterPointDistances = new Point((this.ColumnRight.ActualWidth / 2 + this.ColumnCenter.ActualWidth/2), (this.RowTop.ActualHeight / 2 + this.RowMiddle.ActualHeight/2));
                      
            IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
            IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
        }

        private void DragHandle_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the attach in Loaded, so repeated load cycles do not stack slider
            // handlers.
            rhSlider.ValueChanged -= RhSlider_ValueChanged;
            IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
        }
       
        private void DragHandle_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool isCaptured)
            {
                if (isCaptured)
                {
                    // Fills the ellipse with its own stroke brush, which AssociatedCurve sets to
                    // the curve's focused colour, so the grabbed point shows solid while captured.
                    // If no ellipse has been chosen yet, nothing changes.
                    if (_filledEllisped != null)
                    {
                        _filledEllisped.Opacity = 1d;
                        _filledEllisped.Fill = _filledEllisped.Stroke;
                    }
                }
                else
                {
                    if (_filledEllisped != null)
                    {
                        // Only the fill is cleared on release; the opacity set to 1 on capture
                        // stays.
                        _filledEllisped.Fill = Brushes.Transparent;
                    }
                }
            }
        }

        public Movement Movement
        {
            get;
            private set;
        }

        public int CurrentQuadrantsBits
        {
            get; set;
        }

        public Point EmptyRegionCenterPointDistances
        {
            get;
            private set;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each mouse-button handler sets the allowed Movement and remembers the pressed ellipse
        /// for the capture handler; the cast throws if the sender is not an Ellipse.
        /// </summary>
        void RestrictHorizontally(object sender, MouseButtonEventArgs e)
        {
            Movement = Movement.Horizontal;
            _filledEllisped = (Ellipse)sender;
        }

        void RestrictVertically(object sender, MouseButtonEventArgs e)
        {
            Movement = Movement.Vertical;
            _filledEllisped = (Ellipse)sender;
        }

        void FreeMovement(object sender, MouseButtonEventArgs e)
        {
            Movement = Movement.Free;
            _filledEllisped = (Ellipse)sender;
        }

        /// <summary>
        /// Fixed mode keeps the previously remembered ellipse but clears its fill.
        /// </summary>
        void NoMovmentAllowed(object sender, MouseButtonEventArgs e)
        {
            this.Movement = Movement.Fixed;
            if (_filledEllisped != null)
            {
                _filledEllisped.Fill = Brushes.Transparent;
            }
        }

        private void VisibilityActivationRegion_MouseLeave(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(VisibilityActivationRegion);
            // A null hit-test result means the pointer is over nothing inside the region, so the
            // handle hides. Hidden keeps its layout space, unlike Collapsed.
            var hitTestResult = VisibilityActivationRegion.InputHitTest(position);

            if(hitTestResult == null)
            {
                this.Visibility = Visibility.Hidden;
            }
        }

        #endregion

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

        /// <summary>
        /// Frequency and Gain read straight through to the assigned curve and hold no copy.
        /// </summary>
        public double Frequency
        {
            get
            {
                return _associatedCurve.Frequency;
            }
        }

        public double Gain
        {
            get
            {
                return _associatedCurve.Gain;
            }
        }

        public ResponseCurveBase AssociatedCurve
        {
            get
            {
                return _associatedCurve;
            }

            set
            {
                // The cast throws InvalidCastException for any other curve type. A null value
                // passes the cast, but the cursor read just below then throws.
                _associatedCurve = (LowShelfEqCurveViewModel)value;
                this.DataContext = value;
                lhSlider.Minimum = 0;
                // The range is set before Value so the new index is not clamped to the old range;
                // for example, a LastIndex of 8 gives 0..8.
                lhSlider.Maximum = _associatedCurve.SlopeCursor.LastIndex;
                rhSlider.Minimum = 0;
                rhSlider.Maximum = _associatedCurve.SlopeCursor.LastIndex;
                // If the slider handler is attached, this raises ValueChanged, which writes the
                // same index back to the cursor.
                rhSlider.Value = _associatedCurve.SlopeCursor.Index;

                // These strokes are also the brushes that the capture handler copies into the
                // fill.
                HorizontalMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;
                VerticalMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;
                FreeMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;

            }
        }

        private void RhSlider_ValueChanged(object sender,RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so a slider value of 3.7 sets index 3.
            _associatedCurve.SlopeCursor.Index = (int)e.NewValue;
        }

        private void MouseWheelChanged(object sender, MouseWheelEventArgs e)
        {
            // A negative delta steps left; zero or a positive delta steps right. The returned
            // value goes into the slider, which clamps it to its range, and ValueChanged then
            // pushes it into SlopeCursor.Index.
            rhSlider.Value = e.Delta < 0 ? _associatedCurve.SlopeCursor.MoveLeft(1) : _associatedCurve.SlopeCursor.MoveRight(1);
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
                // Raised on every set, even when the value does not change.
                _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quadrant)));
            }
        }
    }
}
