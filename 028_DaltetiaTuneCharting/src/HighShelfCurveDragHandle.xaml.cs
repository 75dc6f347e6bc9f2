/*
 * Provides a WPF drag handle for a high-shelf EQ curve. Pressing one of its ellipses picks the
 * allowed drag direction, and mouse capture fills that ellipse while a drag is under way.
 * Assigning AssociatedCurve binds the control to a HighShelfEqCurveViewModel, sizes both sliders
 * to its slope cursor and copies its focus colour onto the three drag points. The right slider,
 * the mouse wheel and the curve's slope cursor stay in step: wheel steps move the cursor, the
 * result becomes the slider value, and slider changes write the index back while the control is
 * loaded.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.Tune.Charting
{
    /// <summary>
    /// Interaction logic for HighShelfCurveDragHandle.xaml
    /// </summary>
    public partial class HighShelfCurveDragHandle : UserControl, IDragHandleControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Last ellipse pressed with a movement choice. A Fixed press keeps it, so capture changes
        /// keep filling it until another ellipse is pressed.
        /// </summary>
        private Ellipse _filledEllisped;
        private readonly object _syncObject = new object();
        private HighShelfEqCurveViewModel _associatedCurve;
        private ParamQuadrant _quadrant;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public HighShelfCurveDragHandle()
        {
            InitializeComponent();

            Loaded += DragHandle_Loaded;
            Unloaded += DragHandle_Unloaded;

            IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
        }

        private void DragHandle_Loaded(object sender, RoutedEventArgs e)
        {
            rhSlider.ValueChanged += RhSlider_ValueChanged;

            // Runs on each load, after layout, because ActualWidth and ActualHeight are zero before then.
            // The X value is half the right column plus half the centre column, so columns of 40
            // and 12 give 20 + 6 = 26. The Y value is built the same way from the top and middle
            // rows.
            EmptyRegionCenterPointDistances = new Point(ColumnRight.ActualWidth / 2 + ColumnCenter.ActualWidth / 2, RowTop.ActualHeight / 2 + RowMiddle.ActualHeight / 2);
            // Removing before adding keeps a single subscription. The constructor already added
            // this handler, so the first load would attach it twice without the removal, and after
            // an unload it must be added again.
            IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
            IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
        }

        private void DragHandle_Unloaded(object sender, RoutedEventArgs e)
        {
            // While unloaded, slider changes no longer reach the slope cursor, and Loaded attaches
            // both handlers again.
            rhSlider.ValueChanged -= RhSlider_ValueChanged;

            IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
        }

        private void DragHandle_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Capture makes the pressed ellipse solid in its stroke colour, and losing capture
            // clears only the fill, leaving opacity at 1.0. Nothing happens if no ellipse has been
            // pressed yet.
            if (e.NewValue is bool isCaptured)
            {
                if (isCaptured)
                {
                    if (_filledEllisped is not null)
                    {
                        _filledEllisped.Opacity = 1.0;
                        _filledEllisped.Fill = _filledEllisped.Stroke;
                    }
                }
                else
                {
                    if (_filledEllisped is not null)
                    {
                        _filledEllisped.Fill = Brushes.Transparent;
                    }
                }
            }
        }

        /// <summary>
        /// Indicates on what movement is allowed through dragging.
        /// </summary>
        public Movement Movement { get; private set; }

        /// <summary>
        /// Stores in which quadrant mouse pointer is hovered. 
        /// </summary>
        public int CurrentQuadrantsBits { get; set; }

        /// <summary>
        /// Stays at (0,0) until the first Loaded event computes it.
        /// </summary>
        public Point EmptyRegionCenterPointDistances { get; private set; }

        private void RestrictHorizontally(object sender, MouseButtonEventArgs e)
        {
            Movement = Movement.Horizontal;
            // The cast throws InvalidCastException if this handler is attached to anything other
            // than an Ellipse.
            _filledEllisped = (Ellipse)sender;
        }

        private void RestrictVertically(object sender, MouseButtonEventArgs e)
        {
            Movement = Movement.Vertical;
            _filledEllisped = (Ellipse)sender;
        }

        private void FreeMovement(object sender, MouseButtonEventArgs e)
        {
            Movement = Movement.Free;
            _filledEllisped = (Ellipse)sender;
        }

        private void NoMovmentAllowed(object sender, MouseButtonEventArgs e)
        {
            // Only the fill is cleared, and the remembered ellipse is kept.
            Movement = Movement.Fixed;

            if (_filledEllisped is not null)
            {
                _filledEllisped.Fill = Brushes.Transparent;
            }
        }

        private void VisibilityActivationRegion_MouseLeave(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(VisibilityActivationRegion);

            // InputHitTest returns null where no hit-testable element lies under the point. Hidden
            // keeps the control's layout space, unlike Collapsed.
            var uiElement = VisibilityActivationRegion.InputHitTest(position);

            if (uiElement is null)    // mouse witin the bounds of container but outside shaded region.
            {
                Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// This event is triggered when a property of the handle changes.
        /// </summary>
        private event PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// Events exposes above event by means of locks in accessors.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Locking on the private _syncObject serialises subscription changes made from
                // different threads.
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
        /// Both properties dereference the curve, so reading them before AssociatedCurve is set
        /// throws NullReferenceException.
        /// </summary>
        public double Frequency => _associatedCurve.Frequency;

        public double Gain => _associatedCurve.Gain;


        #region IDragHandleControl Implementation

        public ResponseCurveBase AssociatedCurve 
        { 
            get => _associatedCurve;
            set 
            { 
                // A curve of any other type throws InvalidCastException. A null value passes the
                // cast but fails at the SlopeCursor access below.
                _associatedCurve = (HighShelfEqCurveViewModel)value; 
                DataContext = value;

                // Both sliders span 0 to the cursor's LastIndex, so a slider value maps straight
                // to an index. The left slider gets only a range, with no value or handler.
                lhSlider.Minimum = 0;
                lhSlider.Maximum = _associatedCurve.SlopeCursor.LastIndex;
                
                rhSlider.Minimum = 0;
                rhSlider.Maximum = _associatedCurve.SlopeCursor.LastIndex;
                // If the control is already loaded and the value differs, this fires
                // RhSlider_ValueChanged, which writes the same index back.
                rhSlider.Value = _associatedCurve.SlopeCursor.Index;

                HorizontalMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;
                VerticalMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;
                FreeMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;
            }
        }


        private void RhSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so a slider value of 3.7 becomes index 3.
            _associatedCurve.SlopeCursor.Index = (int)e.NewValue;
        }


        private void MouseWheelChanged(object sender, MouseWheelEventArgs e)
        {
            // The cursor moves one step per wheel event, whatever the size of Delta. Its return
            // value becomes the slider value, which the ValueChanged handler writes back as the
            // index while the control is loaded.
            rhSlider.Value = e.Delta < 0
                ? _associatedCurve.SlopeCursor.MoveLeft(1)        // Negative mouse data means that wheel was rolled backward
                : _associatedCurve.SlopeCursor.MoveRight(1);      // Rolled forward  

        }

        public ParamQuadrant Quadrant
        {
            get => _quadrant;
            set
            {
                _quadrant = value;
                // Raised on every set, even when the value is unchanged, and the null check skips
                // it when nothing is subscribed.
                _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quadrant)));
            }
        }

        #endregion
    }
}
