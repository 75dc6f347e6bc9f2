/*
 * Draws the response of an input high-pass filter. Changes to frequency or shape come in through
 * the Frequency and Filter properties or through a drag via Update, and each value is snapped to a
 * quantised step. ComputeResponse then asks Calculator for the response and writes it into
 * FrequencyResponse. The Altered event of that collection, hooked in Register, rebuilds the
 * Polyline points, which BuildPoints closes down to MinResponse. A frequency at or below
 * OutFrequency puts the filter out, and the response is then flattened instead of evaluated.
 */
using Prism.Mvvm;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Daltetia.Tune.Charting.Curves
{
	[DebuggerDisplay("Input High Pass {Id}")]
	public sealed class InputHighPassCurveViewModel : ResponseCurveBase, IChartUpdatable, IDragableCurveHandle, ICurveVisualState
	{
		#region Fields

		internal ISupportedFilter _filter;
		internal IQuantisedDoubleValue _frequency;
		internal bool _isOut;
		/// <summary>
		/// Entry of ResponseRange found after the chosen frequency. ComputeResponse passes its
		/// Frequency as the corner, so it must be refreshed whenever the frequency changes.
		/// </summary>
		internal TwoPoleBiquadItem RangePoint;

		/// <summary>
		/// Returned as a shared collection whenever no sample reaches MinResponse.
		/// </summary>
		private readonly PointCollection _emptyPoints;
		private CurveDragHandleLabel _curveLabel;
		private bool _isDisposed;
		private bool _isVisible;
		private double _outFrequency;
		private readonly Polyline _actualCurve;
		private readonly LinearGradientBrush _curveFill;

		private readonly SolidColorBrush _focusedStrokeColor;
		private readonly SolidColorBrush _restingStrokeColor;

		#endregion Fields

		#region Constructors

		internal InputHighPassCurveViewModel(
			Polyline actualCurve,
			SolidColorBrush restingStrokeColor,
			SolidColorBrush focusedStrokeColor,
			FrequencyResponseCollection frequencyResponse,
			LinearGradientBrush highlightedInnerZenithFill)
		{
			_emptyPoints = new PointCollection();
			FrequencyResponse = frequencyResponse;
			_actualCurve = actualCurve;
			_curveFill = highlightedInnerZenithFill;
			_focusedStrokeColor = focusedStrokeColor;
			_restingStrokeColor = restingStrokeColor;
			CurveColor = restingStrokeColor;
		}

		#endregion Constructors

		#region Events

		public event EventHandler<MouseEventArgs> ShowGrabHandle;

		#endregion Events

		#region Properties

		public void Attach(CurveDragHandleLabel handle)
		{
			_curveLabel = handle;
			handle.MouseEnter += CurveLabel_MouseEnter;
		}

		public FrequencyResponseCollection FrequencyResponse { get; }

		public XoverCoefficientsCalculator Calculator { get; internal set; }

		public override Shape Curve => _actualCurve;

		public object CurveColor { get; }

		public Brush FocusedStrokeColor => _focusedStrokeColor;

		public CurveDragHandleLabel CurveLabel => _curveLabel;

		public ISupportedFilter Filter
		{
			get { return _filter; }
			set
			{
				if (SetProperty(ref _filter, value))
					ComputeResponse();
			}
		}

		public double Frequency
		{
			get { return _frequency.Value; }
			set
			{
				var filter = FrequencyFilter
					.Parse(value);
				// Values are compared by quantised index, so a value that snaps to the current
				// step changes nothing and raises no notification.
				if (_frequency.Index == filter.Index)
					return;
				{
					_frequency = filter;
					RangePoint = ResponseRange.FindAfterOrDefault(_frequency.Value);
					// At or below OutFrequency the filter counts as out. IsOut is announced only
					// when this flips, and after Frequency.
					var isOut = (_frequency.Value <= OutFrequency);
					var isStateAltered = (_isOut != isOut);
					_isOut = isOut;
					FrequencyDialCursor.Index = filter.Index;
					ComputeResponse();
					RaisePropertyChanged(nameof(Frequency));
					if (isStateAltered)
						RaisePropertyChanged(nameof(IsOut));
				}
			}
		}

		public IDialBehaviourCursorProvider FrequencyDialCursor { get; internal set; }

		public IFindNearestQuantisedDoubleValueProvider FrequencyFilter { get; internal set; }

		public IQuantisedDoubleValue FrequencyOutLimit { get; internal set; }

		public bool IsOut
		{
			get { return _isOut; }
			set
			{
				if (SetProperty(ref _isOut, value))
					ComputeResponse();
			}
		}

		public override bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				// Recomputes even when the value did not change. While the curve is hidden,
				// ComputeResponse flattens the response.
				SetProperty(ref _isVisible, value);
				ComputeResponse();
			}
		}

		public double OutFrequency
		{
			get { return _outFrequency; }
			internal set { SetProperty(ref _outFrequency, value); }
		}

		public IReadOnlyList<ISupportedFilter> SupportedFilters { get; internal set; }

		public IndexedDialCursorProvider<ISupportedFilter> SupportedFiltersCursor { get; internal set; }

		internal FrequencyResponseItem FirstResponse { get; set; }

		internal FrequencyResponseItem LastResponse { get; set; }

		internal ResponseFreqRangeCollection ResponseRange { get; set; }

		#endregion Properties

		#region Methods

		public PointCollection BuildPoints()
		{
			// Samples below MinResponse are dropped so the outline starts where the response rises
			// into view.
			var responses = FrequencyResponse
				.Where(i => i.Response >= MinResponse)
				.ToList();

			if (!responses.Any())
				return _emptyPoints;
			var points = new PointCollection(responses
				.Select(p => PointsNormalizer(p.LogFrequency, p.Response)));
			FirstResponse = responses.First();
			LastResponse = responses.Last();
			// Two extra points at MinResponse, on the first and last kept frequency, close the
			// outline to the floor. With MinResponse -30 and samples (1,-40), (2,-10), (3,0) in
			// log frequency, the first sample is dropped and the points become (2,-30), (2,-10),
			// (3,0), (3,-30), each passed through PointsNormalizer.
			points.Insert(0, PointsNormalizer(FirstResponse.LogFrequency, MinResponse));
			points.Add(PointsNormalizer(LastResponse.LogFrequency, MinResponse));
			return points;
		}

		public override void Normalize()
			=> Application.Current.Dispatcher.Invoke(() => _actualCurve.Points = BuildPoints());

		/// <summary>
		/// Stores the coordinate mappers before subscribing and drawing, because BuildPoints needs
		/// PointsNormalizer. From then on every Altered event redraws the curve.
		/// </summary>
		public override void Register(Func<double, double, Point> normalizer, Func<Point, Point> inversePointCalculator)
		{
			PointsNormalizer = normalizer;
			InversePointCalculator = inversePointCalculator;
			FrequencyResponse.Altered += FrequencyResponse_Altered;
			Normalize();
		}

		public override void Update(Point point)
			=> throw new NotSupportedException();

		/// <summary>
		/// Only the frequency argument is used. RangePoint is refreshed from the snapped value
		/// before ComputeResponse, so the new corner is used even though _frequency is assigned
		/// only afterwards, followed by the notifications.
		/// </summary>
		public override void Update(double ignoreMe, double frequency)
		{
			var filter = FrequencyFilter.Parse(frequency);
			var isFilterAltered = false;
			var isFrequencyAltered = _frequency.Value != filter.Value;
			var isOut = filter.Value <= OutFrequency;
			var isOutStateAltered = (_isOut != isOut);
			// The out state is stored before the response is computed, so ComputeResponse already
			// flattens or evaluates according to the new state.
			_isOut = isOut;
			if (isFilterAltered || isFrequencyAltered || isOutStateAltered)
			{
				RangePoint = ResponseRange.FindAfterOrDefault(filter.Value);
				ComputeResponse();
			}
			if (isFrequencyAltered)
			{
				_frequency = filter;
				FrequencyDialCursor.Index = filter.Index;
				RaisePropertyChanged(nameof(Frequency));
			}
			if (isOutStateAltered)
				RaisePropertyChanged(nameof(IsOut));
			if (isFilterAltered)
				RaisePropertyChanged(nameof(Filter));
		}

		/// <summary>
		/// Requires Calculator, _filter and RangePoint to be set. The filter shape comes from the
		/// DeviceValue of the filter, and the gain is fixed at 0.
		/// </summary>
		internal void ComputeResponse()
		{
			if (_isVisible)
			{
				var responses = Calculator
					.Calc(
						(XoverShape)_filter.DeviceValue,
						isHighPass: true,
						isOffAtEnd: true,
						RangePoint.Frequency,
						gain: 0);
				Application.Current.Dispatcher.Invoke(() =>
				{
					// When out, the curve shows a flat response instead of the high-pass slope.
					if (_isOut)
						FrequencyResponse.Flatten();
					else
						FrequencyResponse.Evaluate(responses);
				});
			}
			else
				FrequencyResponse.Flatten();
		}

		private void CurveLabel_MouseEnter(object sender, MouseEventArgs e)
			=> ShowGrabHandle?.Invoke(this, e);

		private void FrequencyResponse_Altered(object sender, EventArgs e)
			=> Application.Current.Dispatcher.Invoke(() => _actualCurve.Points = BuildPoints());

		protected override void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					// Assumes Attach has run, because _curveLabel is dereferenced here.
					_curveLabel.MouseEnter -= CurveLabel_MouseEnter;
					FrequencyResponse.Altered -= FrequencyResponse_Altered;
				}
				_isDisposed = true;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Focus shows the gradient fill and the focused stroke, and RemoveHightlight clears the
		/// fill and restores the resting stroke.
		/// </summary>
		void ICurveVisualState.ShowHightlight()
			=> Application.Current.Dispatcher.Invoke(() =>
			{
				_actualCurve.Fill = _curveFill;
				_actualCurve.Stroke = _focusedStrokeColor;
			});

		void ICurveVisualState.RemoveHightlight()
			=> Application.Current.Dispatcher.Invoke(() =>
			{
				_actualCurve.Fill = null;
				_actualCurve.Stroke = _restingStrokeColor;
			});

		private void MagnitudeObserver_Changed(object sender, CurveFillChangedEventArg e)
			=> Application.Current.Dispatcher.Invoke(() => _actualCurve.Fill = e.InputFocusBrush);

		#endregion Methods
	}

	/// <summary>
	/// Carries which of frequency and filter shape changed, together with the shape number and
	/// frequency.
	/// </summary>
	public sealed class InputHighPassFilterEqPointAlteredEventArgs : EventArgs
	{
		public bool IsFrequencyAltered { get; internal set; }

		public bool IsFilterAltered { get; internal set; }

		public int FilterShape { get; internal set; }

		public double Frequency { get; internal set; }
	}
}
