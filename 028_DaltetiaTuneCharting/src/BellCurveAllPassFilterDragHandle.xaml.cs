/*
 * A WPF drag handle for a bell curve view model that records a movement mode when one of its
 * shapes is pressed and edits the curve's width index through a slider or the mouse wheel. Each
 * press handler stores a Movement value and the pressed shape; gaining mouse capture fills that
 * shape with its stroke brush, and losing capture clears the fill. AssociatedCurve has to be set
 * before the slider or wheel handlers run, because they read the curve without checking for null.
 * Leaving the activation region hides the control unless the pointer is still over part of it.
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
    /// Defines a CurveDragHandle type that should be used to work with BellCurve model.<br/>
    /// <b>View:</b> BellCurveAllPassFilterDragHandle
    /// </summary>
    public partial class BellCurveAllPassFilterDragHandle : UserControl, IDragHandleControl
    {
        /// <summary>
        /// The last shape pressed for a movement mode. NoMovmentAllowed clears its fill but keeps
        /// the reference, so the next capture refills it.
        /// </summary>
        private Shape? _filledEllisped;
        private BellCurveViewModel? _associatedCurve;
        private ParamQuadrant _quadrant;

        /// <summary>
        /// The lock used by the add and remove accessors of PropertyChanged.
        /// </summary>
        private readonly object _syncObject;
        public BellCurveAllPassFilterDragHandle()
        {
            _syncObject = new object();
            InitializeComponent();
            Loaded += DragHandle_Loaded;
            Unloaded += DragHandle_Unloaded;
            // Loaded removes this handler and adds it again and Unloaded removes it, so after each
            // load it is attached exactly once.
            IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
        }
        private void DragHandle_Loaded(object sender, RoutedEventArgs e)
        {
            rhSlider.ValueChanged += RhSlider_ValueChanged;
            // Horizontal distance from the middle of ColumnCenter to the middle of ColumnRight,
            // vertical from the middle of RowTop to the middle of RowMiddle. For example, columns
            // 40 and 20 wide give 20 + 10 = 30. It is taken on each load and not updated on resize.
            EmptyRegionCenterPointDistances = new Point(ColumnRight.ActualWidth / 2 + 
                ColumnCenter.ActualWidth / 2, RowTop.ActualHeight / 2 + RowMiddle.ActualHeight / 2);
            // Without the removal, the first load would attach the handler a second time on top of
            // the constructor's subscription.
            IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
            IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
        }

        private void DragHandle_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detached here so the slider no longer writes into the curve while the control is
            // unloaded.
            rhSlider.ValueChanged -= RhSlider_ValueChanged;
            IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
        }

        private void DragHandle_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Nothing changes if no shape has been pressed yet.
            if (e.NewValue is Boolean isMouseCaptured)
            {
                if (isMouseCaptured)
                {
                    if (_filledEllisped != null)
                    {
                        _filledEllisped.Opacity = 1.0;
                        _filledEllisped.Fill = _filledEllisped.Stroke;
                    }
                }
                else
                {
                    if (_filledEllisped != null)
                        _filledEllisped.Fill = Brushes.Transparent;
                }
            }
        }

        public Movement Movement { get; private set; }
        
        public Point EmptyRegionCenterPointDistances { get; private set; }

        private void RestrictHorizontally(object sender, MouseButtonEventArgs e)
        {
            Movement = Movement.Horizontal;
            // The cast throws InvalidCastException if sender is not a Shape.
            _filledEllisped = (Shape)sender;
        }

        private void RestrictVertically(object sender, MouseButtonEventArgs e)
        {
            Movement = Movement.Vertical;
            _filledEllisped = (Shape)sender;
        }

        private void FreeMovement(object sender, MouseButtonEventArgs e)
        {
            Movement = Movement.Free;
            _filledEllisped = (Shape)sender;
        }

        private void NoMovmentAllowed(object sender, MouseButtonEventArgs e)
        {
            Movement = Movement.Fixed;
            if (_filledEllisped != null)
                _filledEllisped.Fill = Brushes.Transparent;
        }

        private void VisibilityActivationRegion_MouseLeave(object sender, MouseEventArgs e)
        {
            // InputHitTest returns null only when the point is over no hit-testable part of the
            // region. Moving onto a child element therefore keeps the control visible.
            Point p = e.GetPosition(VisibilityActivationRegion);

            IInputElement result = VisibilityActivationRegion.InputHitTest(p);
            if (result is null)
                Visibility = Visibility.Hidden;
        }

        private event PropertyChangedEventHandler? _propertyChanged;

        /// <inheritdoc/>
        public event PropertyChangedEventHandler? PropertyChanged
        {
            add { lock (_syncObject) _propertyChanged += value; }
            remove { lock (_syncObject) _propertyChanged -= value; }
        }

        /// <summary>
        /// Returns 0 while no curve is associated.
        /// </summary>
        public double Frequency => _associatedCurve?.Frequency ?? 0;

        public Curves.ResponseCurveBase? AssociatedCurve
        {
            get => _associatedCurve;
            set
            {
                // The cast throws if the value is a ResponseCurveBase of another type.
                _associatedCurve = (BellCurveViewModel?)value;
                DataContext = value;
                lhSlider.Minimum = 0;
                // Both sliders span the cursor's indices from 0 to LastIndex. For example, a
                // LastIndex of 9 gives ten positions.
                lhSlider.Maximum = _associatedCurve.WidthCursor.LastIndex;
                rhSlider.Minimum = 0;
                rhSlider.Maximum = _associatedCurve.WidthCursor.LastIndex;
                rhSlider.Value = _associatedCurve.WidthCursor.Index;
                HorizontalMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;
            }
        }
        /// <summary>
        /// The slider value is truncated to an int, so 3.7 becomes index 3.
        /// </summary>
        private void RhSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => _associatedCurve.WidthCursor.Index = (int)e.NewValue;

        /// <summary>
        /// A negative delta moves the cursor left by one, and a positive or zero delta moves it
        /// right. The value returned is put in rhSlider, whose ValueChanged handler writes it back
        /// to the cursor's Index.
        /// </summary>
        private void MouseWheelChanged(object sender, MouseWheelEventArgs e)
            => rhSlider.Value = e.Delta < 0 ? _associatedCurve.WidthCursor.MoveLeft(1) :
            _associatedCurve.WidthCursor.MoveRight(1);

        public ParamQuadrant Quadrant
        {
            get => _quadrant;
            set
            {
                _quadrant = value;
                // PropertyChanged is raised on every set, even when the value is unchanged.
                _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quadrant)));
            }
        }
        /// <summary>
        /// Plain storage that raises no change notification.
        /// </summary>
        public int CurrentQuadrantsBits { get; set; }
    }
}
