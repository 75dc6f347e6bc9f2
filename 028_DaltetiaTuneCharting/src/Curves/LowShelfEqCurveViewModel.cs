/*
 * Draws and edits a low-shelf EQ curve whose frequency, gain and slope are each snapped to
 * quantised steps. Each setter, and the combined drag path in Update, refreshes the cursor for the
 * changed value and recomputes the response through Calculator into FrequencyResponse. It then
 * raises EqPointAltered with all three current values, followed by PropertyChanged. Altered on
 * FrequencyResponse, hooked in Register, rebuilds the Polyline, which is closed to the 0 dB line.
 * The magnitude observer is told the gain on every recompute, and while highlighted its
 * BrushChanged event drives the fill.
 */
using Prism.Mvvm;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Daltetia.Tune.Charting.Curves
{
	[DebuggerDisplay("Low Shelf EQ {Id}")]
	public sealed class LowShelfEqCurveViewModel : ResponseCurveBase, IChartUpdatable, IDragableCurveHandle, ICurveVisualState
	{
		#region Fields

		internal IQuantisedDoubleValue _frequency;
		internal IQuantisedDoubleValue _gain;
		internal IQuantisedDoubleValue _slope;
		private CurveDragHandleLabel _curveLabel;
		private bool _isDisposed;
		private bool _isFlat;
		private bool _isVisible;
		/// <summary>
		/// Gain held before IsFlat was switched on, restored when it is switched off.
		/// </summary>
		private double _previousGain;
		private readonly Polyline _actualCurve;
		/// <summary>
		/// Supplies the resting and focus fills and is updated with the gain so the fill can follow
		/// boost or cut.
		/// </summary>
		private readonly CurveFillChangeNotificationProvider _magnitudeObserver;

		private readonly SolidColorBrush _focusedStrokeColor;
		private readonly SolidColorBrush _restingStrokeColor;

		#endregion Fields

		#region Constructors

		internal LowShelfEqCurveViewModel(
			Polyline actualCurve,
			IEqCurveColors colors,
			FrequencyResponseCollection frequencyResponse,
			CurveFillChangeNotificationProvider magnitudeObserver)
		{
			_actualCurve = actualCurve;
			FrequencyResponse = frequencyResponse;
			_magnitudeObserver = magnitudeObserver;
			_focusedStrokeColor = colors.InputFocusStroke;
			_restingStrokeColor = colors.RestingStroke;

			// Freezing makes the brushes read-only so they can be used from threads other than the
			// one that created them. This and the fill run on the UI dispatcher because the
			// Polyline belongs to it.
			Application.Current.Dispatcher.Invoke(() =>
			{
				_restingStrokeColor.Freeze();
				_focusedStrokeColor.Freeze();
				_actualCurve.Fill = magnitudeObserver.RestingFill;
			});
		}

		#endregion Constructors

		#region Events

		public event EventHandler<ShelfCurveEqPointAlteredEventArgs> EqPointAltered;

		public event EventHandler<MouseEventArgs> ShowGrabHandle;

		#endregion Events

		#region Properties

		public FrequencyResponseCollection FrequencyResponse { get; }

		public void Attach(CurveDragHandleLabel handle)
		{
			_curveLabel = handle;
			handle.MouseEnter += CurveLabel_MouseEnter;
		}

		public IFilterCofficientsCalculator Calculator { get; internal set; }

		public override Shape Curve => _actualCurve;

		public CurveDragHandleLabel CurveLabel => _curveLabel;

		public double Frequency
		{
			get { return _frequency.Value; }
			set
			{
				var filter = FrequencyFilter
					.Parse(value);
				// Compared by quantised index, so a value that snaps to the current step is
				// ignored.
				if (_frequency.Index == filter.Index)
					return;

				_frequency = filter;
				// RangePoint supplies the corner frequency to Calculator, so it is updated before
				// ComputeResponse.
				RangePoint = ResponseRange.FindAfterOrDefault(_frequency.Value);
				FrequencyCursor.Index = filter.Index;
				ComputeResponse();
				EqPointAltered?.Invoke(
					this,
					new ShelfCurveEqPointAlteredEventArgs
					{
						IsFrequencyAltered = true,
						Gain = _gain.Value,
						Frequency = _frequency.Value,
						Slope = _slope.Value
					});
				RaisePropertyChanged(nameof(Frequency));
			}
		}

		public IDialBehaviourCursorProvider FrequencyCursor { get; internal set; }

		public IFindNearestQuantisedDoubleValueProvider FrequencyFilter { get; internal set; }

		public double Gain
		{
			get { return _gain.Value; }
			set
			{
				var filter = GainFilter
					.Parse(value);
				// A gain snapping to the current step leaves everything unchanged. Otherwise the
				// cursor, stored gain and response are updated before the event and the
				// notification.
				if (_gain.Index == filter.Index)
					return;

				GainCursor.Index = filter.Index;
				_gain = filter;
				ComputeResponse();
				EqPointAltered?.Invoke(
					this,
					new ShelfCurveEqPointAlteredEventArgs
					{
						IsGainAltered = true,
						Gain = _gain.Value,
						Frequency = _frequency.Value,
						Slope = _slope.Value
					});
				RaisePropertyChanged(nameof(Gain));
			}
		}

		public IDialBehaviourCursorProvider GainCursor { get; internal set; }

		public IFindNearestQuantisedDoubleValueProvider GainFilter { get; internal set; }

		/// <summary>
		/// Turning flat on stores the current gain and snaps the gain to the step nearest 0 dB.
		/// Turning it off restores the stored gain. When the gain step changes, the response is
		/// recomputed and EqPointAltered and Gain are raised.
		/// </summary>
		public bool IsFlat
		{
			get { return _isFlat; }
			set
			{
				if (value == _isFlat)
					return;
				if (value)
				{
					PreviousGain = Gain;
					var gain = GainFilter.Parse(0d);
					if (_gain.Index != gain.Index)
					{
						GainCursor.Index = gain.Index;
						_gain = gain;
						OnFlatGainChanged();
					}
				}
				else
				{
					var gain = GainFilter.Parse(PreviousGain);
					if (_gain.Index != gain.Index)
					{
						GainCursor.Index = gain.Index;
						_gain = gain;
						OnFlatGainChanged();
					}
				}
				// Set last, so any Gain notification from OnFlatGainChanged comes before the
				// IsFlat notification.
				SetProperty(ref _isFlat, value);
			}
		}

		public override bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				// Recomputes even if unchanged. Hidden curves get a flattened response.
				SetProperty(ref _isVisible, value);
				ComputeResponse();
			}
		}

		public double PreviousGain
		{
			get { return _previousGain; }
			set { SetProperty(ref _previousGain, value); }
		}

		public TwoPoleBiquadItem RangePoint { get; internal set; }

		public double Slope
		{
			get { return _slope.Value; }
			set
			{
				var filter = SlopeFilter
					.Parse(value);
				// Same pattern as Frequency and Gain, with IsSlopeAltered set in the event.
				if (_slope.Index == filter.Index)
					return;

				_slope = filter;
				SlopeCursor.Index = filter.Index;
				ComputeResponse();
				EqPointAltered?.Invoke(
					this,
					new ShelfCurveEqPointAlteredEventArgs
					{
						IsSlopeAltered = true,
						Slope = _slope.Value,
						Frequency = _frequency.Value,
						Gain = _gain.Value
					});
				RaisePropertyChanged(nameof(Slope));
			}
		}

		public IDialBehaviourCursorProvider SlopeCursor { get; internal set; }

		public IFindNearestQuantisedDoubleValueProvider SlopeFilter { get; internal set; }

		internal FrequencyResponseItem FirstResponse { get; set; }

		internal FrequencyResponseItem LastResponse { get; set; }

		internal ResponseFreqRangeCollection ResponseRange { get; set; }

		public Brush FocusedStrokeColor => _focusedStrokeColor;

		#endregion Properties

		#region Methods

		public override void Normalize()
			=> Application.Current.Dispatcher.Invoke(() => _actualCurve.Points = BuildPoints());

		public override void Register(Func<double, double, Point> normalizer, Func<Point, Point> inversePointCalculator)
		{
			PointsNormalizer = normalizer;
			InversePointCalculator = inversePointCalculator;
			FrequencyResponse.Altered += FrequencyResponse_Altered;
			Normalize();
		}

		/// <summary>
		/// The point is passed on as-is, X as frequency and Y as gain, so it must already be in
		/// those units.
		/// </summary>
		public override void Update(Point point)
			=> Update(point.X, point.Y);

		public override void Update(double frequency, double gain)
		{
			// Raw arguments are compared with stored quantised values. If the stored gain is 3 and
			// the drag reports 3.02, the gain counts as altered even when it snaps back to the
			// same step, so the response is recomputed and the event raised.
			var isGainAltered = _gain.Value != gain;
			var isFrequencyAltered = _frequency.Value != frequency;
			if (isGainAltered || isFrequencyAltered)
			{
				// The observer receives the raw, unsnapped gain.
				_magnitudeObserver.Update(gain);
				var frequencyValue = isFrequencyAltered
					? FrequencyFilter.Parse(frequency)
					: _frequency;
				var gainValue = isGainAltered
					? GainFilter.Parse(gain)
					: _gain;

				if (isFrequencyAltered)
					RangePoint = ResponseRange.FindAfterOrDefault(frequencyValue.Value);

				// The response is computed from the new values before the fields are assigned. The
				// fields are then set so the event below reports the new state.
				var responses = Calculator.Calc(RangePoint.Frequency, gainValue.Value, _slope.Value);

				Application.Current.Dispatcher.Invoke(() => FrequencyResponse.Evaluate(responses));

				if (isFrequencyAltered)
				{
					FrequencyCursor.Index = frequencyValue.Index;
					_frequency = frequencyValue;
				}
				if (isGainAltered)
				{
					GainCursor.Index = gainValue.Index;
					_gain = gainValue;
				}
				EqPointAltered?.Invoke(
					this,
					new ShelfCurveEqPointAlteredEventArgs
					{
						IsGainAltered = isGainAltered,
						IsFrequencyAltered = isFrequencyAltered,
						Gain = _gain.Value,
						Frequency = _frequency.Value,
						Slope = _slope.Value
					});
				if (isFrequencyAltered)
					RaisePropertyChanged(nameof(Frequency));
				if (isGainAltered)
					RaisePropertyChanged(nameof(Gain));
			}
		}

		/// <summary>
		/// Unlike the high-pass curve, no samples are dropped. The outline is closed to 0 dB at
		/// FirstResponse and LastResponse, which must be set before the first draw, so the fill
		/// covers the boost or cut area.
		/// </summary>
		private PointCollection BuildPoints()
		{
			var points = new PointCollection(FrequencyResponse
				.Select(p => PointsNormalizer(p.LogFrequency, p.Response)));
			points.Insert(0, PointsNormalizer(FirstResponse.LogFrequency, 0D));
			points.Add(PointsNormalizer(LastResponse.LogFrequency, 0D));
			return points;
		}

		/// <summary>
		/// When visible, the observer gets the current gain first, then the response is evaluated
		/// on the UI dispatcher. When hidden, it is flattened there.
		/// </summary>
		private void ComputeResponse()
		{
			if (_isVisible)
			{
				_magnitudeObserver.Update(_gain.Value);
				var responses = Calculator.Calc(RangePoint.Frequency, _gain.Value, _slope.Value);

				Application.Current.Dispatcher.Invoke(() => FrequencyResponse.Evaluate(responses));
			}
			else
				Application.Current.Dispatcher.Invoke(() => FrequencyResponse.Flatten());
		}

		/// <summary>
		/// Shared by both branches of IsFlat after the gain step has changed.
		/// </summary>
		private void OnFlatGainChanged()
		{
			ComputeResponse();
			EqPointAltered?.Invoke(
				this,
				new ShelfCurveEqPointAlteredEventArgs
				{
					IsGainAltered = true,
					Gain = _gain.Value,
					Frequency = _frequency.Value,
					Slope = _slope.Value
				});
			RaisePropertyChanged(nameof(Gain));
		}

		private void CurveLabel_MouseEnter(object sender, MouseEventArgs e)
			=> ShowGrabHandle?.Invoke(this, e);

		private void FrequencyResponse_Altered(object sender, EventArgs e)
		{
			// Does nothing when there is no current Application or dispatcher.
			Application.Current?.Dispatcher?.Invoke(() => _actualCurve.Points = BuildPoints());
		}

		protected override void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					FrequencyResponse.Altered -= FrequencyResponse_Altered;
					_curveLabel.MouseEnter -= CurveLabel_MouseEnter;
					// Removing a handler that was never added is harmless, so this is fine whether
					// or not the curve is highlighted.
					_magnitudeObserver.BrushChanged -= MagnitudeObserver_Changed;
				}
				_isDisposed = true;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The observer is initialised with the current gain, then its BrushChanged event updates
		/// the fill as the gain moves. RemoveHightlight removes that subscription.
		/// </summary>
		void ICurveVisualState.ShowHightlight()
		{
			_magnitudeObserver.Initialize(_gain.Value);
			_magnitudeObserver.BrushChanged += MagnitudeObserver_Changed;

			Application.Current.Dispatcher.Invoke(() =>
			{
				_actualCurve.Fill = _magnitudeObserver.InputFocusFill;
				_actualCurve.Stroke = _focusedStrokeColor;
			});
		}

		void ICurveVisualState.RemoveHightlight()
		{
			_magnitudeObserver.BrushChanged -= MagnitudeObserver_Changed;
			Application.Current.Dispatcher.Invoke(() =>
			{
				_actualCurve.Fill = _magnitudeObserver.RestingFill;
				_actualCurve.Stroke = _restingStrokeColor;
			});
		}

		private void MagnitudeObserver_Changed(object sender, CurveFillChangedEventArg e)
		{
			Application.Current.Dispatcher.Invoke(() => _actualCurve.Fill = e.InputFocusBrush);
		}

		#endregion Methods
	}

	/// <summary>
	/// Flags name the value that triggered the event. Every raise in LowShelfEqCurveViewModel fills
	/// all three values with the current state.
	/// </summary>
	public sealed class ShelfCurveEqPointAlteredEventArgs : EventArgs
	{
		#region Properties

		public bool IsSlopeAltered { get; internal set; }

		public bool IsFrequencyAltered { get; internal set; }

		public bool IsGainAltered { get; internal set; }

		public double Slope { get; internal set; }

		public double Gain { get; internal set; }

		public double Frequency { get; internal set; }

		#endregion Properties
	}
}
