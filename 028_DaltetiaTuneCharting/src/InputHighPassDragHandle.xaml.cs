/*
 * Acts as a drag handle for a high-pass curve, with handlers that select horizontal or fixed
 * movement and fill the pressed ellipse while mouse capture lasts. Setting AssociatedCurve gives
 * both sliders the range of the curve's filter cursor. rhSlider changes and mouse-wheel steps then
 * drive the cursor index. Handlers are attached on Loaded and removed on Unloaded. Leaving the
 * activation region hides the control when nothing in the region is under the pointer.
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
	/// Interaction logic for InputHighPassDragHandle.xaml
	/// </summary>
	public partial class InputHighPassDragHandle : UserControl, IDragHandleControl, INotifyPropertyChanged
	{
		#region private fields

		/// <summary>
		/// Null until AssociatedCurve is set; the slider and wheel handlers dereference it.
		/// </summary>
		private InputHighPassCurveViewModel _associatedCurve;
		private ParamQuadrant _quadrant;
		private Ellipse _filledEllisped;
		private readonly object _syncObject;
		private event PropertyChangedEventHandler _propertyChanged;

		#endregion private fields

		#region ctor

		public InputHighPassDragHandle()
		{
			_syncObject = new object();
			InitializeComponent();

			Loaded += DragHandle_Loaded;
			Unloaded += DragHandle_Unloaded;
			IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
		}

		private void DragHandle_Loaded(object sender, RoutedEventArgs e)
		{
			// Paired with the removal in Unloaded, so the handler is attached only while the
			// control is loaded.
			rhSlider.ValueChanged += RhSlider_ValueChanged;

			// Computed on each load, after layout gives real sizes. Right and center columns 20 wide with
			// 20-high rows give (20, 20).
			EmptyRegionCenterPointDistances = new Point(
				ColumnRight.ActualWidth / 2 + ColumnCenter.ActualWidth / 2,
				RowTop.ActualHeight / 2 + RowMiddle.ActualHeight / 2);

			// Removing first keeps a single subscription, since the constructor already attached
			// it.
			IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
			IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
		}

		public Point EmptyRegionCenterPointDistances { get; private set; }

		#endregion ctor

		#region INotifyPropertyChanged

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

		#endregion INotifyPropertyChanged

		#region properties 

		public Movement Movement { get; private set; }

		public int CurrentQuadrantsBits { get; set; }

		#endregion properties

		#region private methods

		private void DragHandle_Unloaded(object sender, RoutedEventArgs e)
		{
			// Loaded attaches these again.
			rhSlider.ValueChanged -= RhSlider_ValueChanged;
			IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
		}

		#endregion private methods

		#region event handlers

		/// <summary>
		/// Fills the pressed ellipse with its stroke brush when capture starts and clears the fill
		/// when it ends; nothing happens before any ellipse is pressed.
		/// </summary>
		private void DragHandle_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue is bool mouseIsCaptured)
			{
				if (mouseIsCaptured)
				{
					if (_filledEllisped != null)
					{
						this._filledEllisped.Opacity = 1.0;
						this._filledEllisped.Fill = this._filledEllisped.Stroke;
					}
				}
				else
				{
					if (this._filledEllisped != null)
					{
						this._filledEllisped.Fill = Brushes.Transparent;
					}
				}
			}
		}

		/// <summary>
		/// Fixed movement clears the fill but keeps the last pressed ellipse remembered.
		/// </summary>
		private void NoMovmentAllowed(object sender, MouseButtonEventArgs e)
		{
			Movement = Movement.Fixed;
			if (_filledEllisped != null)
			{
				this._filledEllisped.Fill = Brushes.Transparent;
			}
		}

		/// <summary>
		/// The sender must be an Ellipse, or the cast throws.
		/// </summary>
		private void RestrictHorizontally(object sender, MouseButtonEventArgs e)
		{
			Movement = Movement.Horizontal;
			this._filledEllisped = (Ellipse)sender;
		}

		/// <summary>
		/// The cast truncates toward zero, so a slider value of 2.7 selects cursor index 2.
		/// </summary>
		private void RhSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			_associatedCurve.SupportedFiltersCursor.Index = (int)e.NewValue;
		}

		#endregion event handlers

		#region ICurveControl

		public ResponseCurveBase AssociatedCurve
		{
			get => _associatedCurve;
			set
			{
				_associatedCurve = (InputHighPassCurveViewModel)value;

				DataContext = value;

				lhSlider.Minimum = 0d;
				// Both sliders span 0 to the cursor's LastIndex; with LastIndex 4 there are five
				// positions, 0 through 4.
				lhSlider.Maximum = _associatedCurve.SupportedFiltersCursor.LastIndex;

				rhSlider.Minimum = 0d;
				rhSlider.Maximum = _associatedCurve.SupportedFiltersCursor.LastIndex;

				// reflect associated curve colors
				HorizontalMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;
			}
		}

		public ParamQuadrant Quadrant
		{
			get => _quadrant;
			set
			{
				_quadrant = value;
				// Raised on every set, even when the value does not change.
				_propertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quadrant)));
			}
		}

		private void VisibilityActivationRegion_MouseLeave(object sender, MouseEventArgs e)
		{
			var position = e.GetPosition(VisibilityActivationRegion);
			// A null hit test means no element of the region lies under the leaving point; Hidden
			// keeps the control's layout space.
			var result = VisibilityActivationRegion.InputHitTest(position);
			if (result == null)
			{
				this.Visibility = Visibility.Hidden;
			}
		}

		private void MouseWheelChanged(object sender, MouseWheelEventArgs e)
		{
			// A negative Delta (wheel down) moves the cursor one step left and a positive one
			// moves it right. The returned value goes into rhSlider, whose ValueChanged handler
			// writes the index back to the cursor, but only if the slider value actually changes.
			rhSlider.Value = (e.Delta < 0) ? _associatedCurve.SupportedFiltersCursor.MoveLeft(1) : _associatedCurve.SupportedFiltersCursor.MoveRight(1);
		}

		#endregion ICurveControl
	}
}
