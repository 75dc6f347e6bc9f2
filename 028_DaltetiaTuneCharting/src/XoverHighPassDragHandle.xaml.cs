/*
 * Runs a WPF drag handle for a crossover high-pass curve that offers only horizontal or fixed
 * movement. Assigning a curve sizes both sliders to the curve's supported-filters cursor and
 * colours the single drag point; after that the right-hand slider or the mouse wheel changes the
 * cursor's index. RestrictHorizontally records the pressed ellipse, the capture handler fills it
 * while the mouse is held, and NoMovmentAllowed switches to Fixed and clears the fill. Loaded
 * measures the grid into EmptyRegionCenterPointDistances and attaches the slider handler, which
 * Unloaded detaches again.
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
    public partial class XoverHighPassDragHandle : UserControl, IDragHandleControl, INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// Assigned only by the AssociatedCurve setter; the slider and wheel handlers throw if they
        /// run before that.
        /// </summary>
        XOverHighPassFilterCurveViewModel _associatedCurve;
        /// <summary>
        /// Stays null until RestrictHorizontally runs; the capture and Fixed handlers skip it while
        /// it is null.
        /// </summary>
        Ellipse _filledEllisped;
        ParamQuadrant _quadrant;
        object _syncObject = new object();

        #endregion

        #region Events

        event PropertyChangedEventHandler _propertyChanged;

        #endregion

        #region Constructors

        public XoverHighPassDragHandle()
        {
            InitializeComponent();
            Loaded += DragHandle_Loaded;
            Unloaded += DragHandle_Unloaded;
            // Loaded removes and re-adds this subscription, so the handler stays attached once
            // across the first load and every reload.
            IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
        }

        /// <summary>
        /// Runs on each load, after layout has sized the grid. The slider handler attached here is
        /// removed again on Unloaded.
        /// </summary>
        private void DragHandle_Loaded(object sender, RoutedEventArgs e)
        {
            rhSlider.ValueChanged += RhSlider_ValueChanged;
            // For example, a right column 40 wide and a centre column 20 wide give X = 20 + 10 =
            // 30; a top row 30 high and a middle row 10 high give Y = 15 + 5 = 20.
            this.EmptyRegionCenterPointDistances = new Point((this.ColumnRight.ActualWidth / 2 + this.ColumnCenter.ActualWidth/2), (this.RowTop.ActualHeight / 2 + this.RowMiddle.ActualHeight/2));
                      
            IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
            IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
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
                // Add and remove take the same lock, so concurrent subscribers do not lose each
                // other's delegates.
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
            // Loaded attaches this handler again, so capture highlighting resumes after the
            // control is reloaded.
            IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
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
                        // The stroke was set to the curve's focused colour in AssociatedCurve, so
                        // the captured point fills with that colour at full opacity.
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
      

        void NoMovmentAllowed(object sender, MouseButtonEventArgs e)
        {
            // Clears the fill of the last pressed ellipse but keeps the reference, so a later
            // capture can fill it again.
            this.Movement = Movement.Fixed;
            if (_filledEllisped != null)
            {
                _filledEllisped.Fill = Brushes.Transparent;
            }
        }
      
        void RestrictHorizontally(object sender, MouseButtonEventArgs e)
        {
            Movement = Movement.Horizontal;
            // The cast throws if this handler is attached to anything but an Ellipse.
            _filledEllisped = (Ellipse)sender;
        }

        void RhSlider_ValueChanged(object sender,RoutedPropertyChangedEventArgs<double> e)
        {
            // Truncating cast: a value of 2.9 selects index 2.
            _associatedCurve.SupportedFiltersCursor.Index =(int) e.NewValue;
        }

        void VisibilityActivationRegion_MouseLeave(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(VisibilityActivationRegion);
            // A null result means the pointer has left every part of the region, not just moved
            // onto a child, so only then is the handle hidden.
            var hitTestResult = VisibilityActivationRegion.InputHitTest(position);

            if(hitTestResult == null)
            {
                this.Visibility = Visibility.Hidden;
            }
        }

        private void MouseWheelChanged(object sender, MouseWheelEventArgs e)
        {
            // Delta below zero calls MoveLeft, and zero or above calls MoveRight. The result
            // becomes the slider value, and its ValueChanged handler then sets
            // SupportedFiltersCursor.Index, so cursor and slider stay in step.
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
                // Throws InvalidCastException for curve types other than the high-pass view model;
                // a null value fails on the following cursor read.
                _associatedCurve = (XOverHighPassFilterCurveViewModel)value;
                this.DataContext = value;
                lhSlider.Minimum = 0;
                lhSlider.Maximum = _associatedCurve.SupportedFiltersCursor.LastIndex;
                rhSlider.Minimum = 0;
                // Both sliders share 0..LastIndex, and the maximum is set before Value so the
                // current index is not clamped by a smaller old range.
                rhSlider.Maximum = lhSlider.Maximum;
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
                // Fires on every assignment, including when the same quadrant is set again.
                _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quadrant)));
            }
        }

        #endregion
    }
}
