/*
 * A WPF drag handle for a bell curve view model, adjusted in both frequency and gain. Pressing one
 * of its ellipses records a Movement mode and remembers that ellipse, which is filled with its
 * stroke brush while the control holds mouse capture. The width index is edited through rhSlider
 * or the mouse wheel, and both paths end in WidthCursor.Index. AssociatedCurve must be assigned
 * before those handlers fire, since they read the curve directly. The control hides itself once
 * the pointer leaves its activation region.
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
    /// <b>View:</b> BellCurveDragHandle
    /// </summary>
    public partial class BellCurveDragHandle : UserControl, IDragHandleControl
    {
        /// <summary>
        /// Set by the three movement press handlers and kept by NoMovmentAllowed. The capture
        /// handler fills or clears it.
        /// </summary>
        private Ellipse? _filledEllisped;
        private BellCurveViewModel? _associatedCurve;
        private ParamQuadrant _quadrant;

        /// <summary>
        /// Guards subscription changes on the private event behind PropertyChanged.
        /// </summary>
        private readonly object _syncObject;
        public BellCurveDragHandle()
        {
            _syncObject = new object();
            InitializeComponent();
            Loaded += DragHandle_Loaded;
            Unloaded += DragHandle_Unloaded;
            // The Loaded handler re-adds this subscription only after removing it, so a reload
            // does not stack handlers.
            IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
        }
        private void DragHandle_Loaded(object sender, RoutedEventArgs e)
        {
            // The slider is wired only while loaded. Unloaded detaches it.
            rhSlider.ValueChanged += RhSlider_ValueChanged;
            // Distance from the middle of ColumnCenter to the middle of ColumnRight, and from the
            // middle of RowTop to the middle of RowMiddle. For example, rows 30 and 50 high give
            // 15 + 25 = 40. It is read on each load, after layout.
            EmptyRegionCenterPointDistances = new Point(ColumnRight.ActualWidth / 2 +
                ColumnCenter.ActualWidth / 2, RowTop.ActualHeight / 2 + RowMiddle.ActualHeight / 2);
            IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
            IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
        }

        private void DragHandle_Unloaded(object sender, RoutedEventArgs e)
        {
            rhSlider.ValueChanged -= RhSlider_ValueChanged;
            IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
        }

        private void DragHandle_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Capture gained sets the ellipse fully opaque and fills it with its own stroke brush.
            // Capture lost makes the fill transparent but leaves the opacity as it was.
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
            // The cast throws InvalidCastException if sender is not an Ellipse.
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
            // Only the fill is cleared. The stored ellipse is kept, so a later capture fills it
            // again.
            Movement = Movement.Fixed;
            if (_filledEllisped != null)
                _filledEllisped.Fill = Brushes.Transparent;
        }

        private void VisibilityActivationRegion_MouseLeave(object sender, MouseEventArgs e)
        {
            Point p = e.GetPosition(VisibilityActivationRegion);

            // The point is taken relative to the region. A null hit means the pointer is outside
            // every hit-testable part of it, and only then is the control hidden.
            IInputElement result = VisibilityActivationRegion.InputHitTest(p);
            if (result is null)
                Visibility = Visibility.Hidden;
        }

        private event PropertyChangedEventHandler? _propertyChanged;

        /// <inheritdoc/>
        public event PropertyChangedEventHandler? PropertyChanged
        {
            // The lock keeps concurrent add and remove calls from losing each other's handlers.
            add { lock (_syncObject) _propertyChanged += value; }
            remove { lock (_syncObject) _propertyChanged -= value; }
        }

        /// <summary>
        /// Both values fall back to 0 when no curve is associated.
        /// </summary>
        public double Frequency => _associatedCurve?.Frequency ?? 0;
        public double Gain => _associatedCurve?.Gain ?? 0;


        public Curves.ResponseCurveBase? AssociatedCurve
        {
            get => _associatedCurve;
            set
            {
                // Any ResponseCurveBase other than BellCurveViewModel makes this cast throw.
                _associatedCurve = (BellCurveViewModel?)value;
                DataContext = value;
                lhSlider.Minimum = 0;
                // The slider range is 0 to LastIndex. For example, LastIndex 4 gives indices 0
                // through 4.
                lhSlider.Maximum = _associatedCurve.WidthCursor.LastIndex;
                rhSlider.Minimum = 0;
                rhSlider.Maximum = _associatedCurve.WidthCursor.LastIndex;
                // When the ValueChanged handler is attached, this assignment writes the same index
                // back to the cursor.
                rhSlider.Value = _associatedCurve.WidthCursor.Index;
                HorizontalMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;
                // All three movement ellipses take the curve's focused stroke, which the capture
                // handler later copies into the fill.
                VerticalMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;
                FreeMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;
            }
        }

        /// <summary>
        /// (int) truncates, so a value of 2.9 gives index 2.
        /// </summary>
        private void RhSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => _associatedCurve.WidthCursor.Index = (int)e.NewValue;

        /// <summary>
        /// A wheel delta below 0 moves the cursor one step left, and anything else moves it one
        /// step right. The slider then mirrors the returned value and sets the cursor's Index
        /// through its handler.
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
                // The notification is sent on each assignment, whether or not the value changed.
                _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quadrant)));
            }
        }
        /// <summary>
        /// Changing this raises no PropertyChanged.
        /// </summary>
        public int CurrentQuadrantsBits { get; set; }
    }
}
