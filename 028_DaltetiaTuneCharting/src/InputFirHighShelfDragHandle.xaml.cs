/*
 * Acts as a drag handle for a high-shelf curve. Mouse-button handlers on its ellipses pick a
 * Movement mode and remember the pressed ellipse, which is filled with its stroke brush while the
 * control holds mouse capture. Setting AssociatedCurve makes the view model the DataContext and
 * colors the drag points, and Frequency and Gain are read through it. Leaving the activation
 * region hides the control unless some element of the region is still under the pointer.
 */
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
	/// Interaction logic for InputFirHighShelfDragHandle.xaml
	/// </summary>
	public partial class InputFirHighShelfDragHandle : UserControl, IDragHandleControl, INotifyPropertyChanged
	{
		#region private fields

		/// <summary>
		/// The ellipse most recently pressed through a movement handler; it keeps this value after
		/// capture ends, with only its fill cleared.
		/// </summary>
		private Ellipse _filledEllisped;
		/// <summary>
		/// Null until AssociatedCurve is set, so reading Frequency or Gain before then throws a
		/// NullReferenceException.
		/// </summary>
		private InputFirHighShelfEqCurveViewModel _associatedCurve;
		private ParamQuadrant _quadrant;
		/// <summary>
		/// Lock that guards adding and removing PropertyChanged subscribers.
		/// </summary>
		private readonly object _syncObject;
		private event PropertyChangedEventHandler _propertyChanged;

		#endregion private fields

		#region ctor

		public InputFirHighShelfDragHandle()
		{
			_syncObject = new object();
			InitializeComponent();

			Loaded += DragHandle_Loaded;
			IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
			Unloaded += DragHandle_Unloaded;
		}

		private void DragHandle_Unloaded(object sender, RoutedEventArgs e)
		{
			// Loaded attaches it again.
			IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
		}

		private void DragHandle_Loaded(object sender, RoutedEventArgs e)
		{
			// Actual sizes are zero before layout, so this is computed on each Loaded and not
			// after resizes. A 20-wide center column and 20-high rows give (10, 20).
			EmptyRegionCenterPointDistances = new Point(
				ColumnCenter.ActualWidth / 2, 
				RowTop.ActualHeight / 2 + RowMiddle.ActualHeight / 2);

			// The constructor already attached this handler, and removing an absent handler does
			// nothing, so removing before adding keeps exactly one subscription across repeated
			// loads.
			IsMouseCapturedChanged -= DragHandle_IsMouseCapturedChanged;
			IsMouseCapturedChanged += DragHandle_IsMouseCapturedChanged;
		}

		#endregion ctor

		#region properties 

		public Movement Movement { get; private set; }

		public int CurrentQuadrantsBits { get; set; }

		#endregion properties

		#region private methods

		/// <summary>
		/// When capture starts, the pressed ellipse gets its stroke brush as its fill at full
		/// opacity; when capture ends, the fill becomes transparent. Nothing happens if no ellipse
		/// has been pressed yet.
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

		#endregion private methods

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

		public Point EmptyRegionCenterPointDistances { get; private set; }

		#endregion INotifyPropertyChanged

		#region slider events

		/// <summary>
		/// Each movement handler casts its sender, so it must be an Ellipse or an
		/// InvalidCastException is thrown.
		/// </summary>
		private void RestrictHorizontally(object sender, MouseButtonEventArgs e)
		{
			Movement = Movement.Horizontal;
			this._filledEllisped = (Ellipse)sender;
		}

		private void RestrictVertically(object sender, MouseButtonEventArgs e)
		{
			Movement = Movement.Vertical;
			this._filledEllisped = (Ellipse)sender;
		}

		private void FreeMovement(object sender, MouseButtonEventArgs e)
		{
			Movement = Movement.Free;
			this._filledEllisped = (Ellipse)sender;
		}

		/// <summary>
		/// Fixed movement keeps the last pressed ellipse but clears its fill at once.
		/// </summary>
		private void NoMovmentAllowed(object sender, MouseButtonEventArgs e)
		{
			Movement = Movement.Fixed;
			if (_filledEllisped != null)
			{
				this._filledEllisped.Fill = Brushes.Transparent;
			}
		}

		#endregion slider events

		#region event handlers

		private void VisibilityActivationRegion_MouseLeave(object sender, MouseEventArgs e)
		{
			var position = e.GetPosition(VisibilityActivationRegion);
			// The hit test returns null only when no element of the region is at the leaving
			// point, so moving onto a child keeps the handle shown; Hidden still reserves its
			// layout space.
			var result = VisibilityActivationRegion.InputHitTest(position);
			if (result == null)
			{
				this.Visibility = Visibility.Hidden;
			}
		}

		#endregion event handlers

		#region ICurveControl

		public double Frequency => _associatedCurve.Frequency;

		public double Gain => _associatedCurve.Gain;

		public ResponseCurveBase AssociatedCurve
		{
			get => _associatedCurve;
			set
			{
				// A different curve type throws here; a null value passes the cast but then fails
				// on the stroke lines below.
				_associatedCurve = (InputFirHighShelfEqCurveViewModel)value;

				DataContext = value;

				// The capture handler later copies this stroke into the fill of whichever drag
				// point is pressed.
				HorizontalMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;
				VerticalMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;
				FreeMovementDragPoint.Stroke = _associatedCurve.FocusedStrokeColor;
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

		#endregion ICurveControl

	}
}
