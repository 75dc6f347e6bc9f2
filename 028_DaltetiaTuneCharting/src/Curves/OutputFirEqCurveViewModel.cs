/*
 * Displays an output FIR response that cannot be dragged. Register hooks Altered on
 * FrequencyResponse so each change redraws the Polyline. BuildPoints clamps the curve to the
 * bottom of the magnitude axis and interpolates where it crosses that floor. Both Update overloads
 * throw.
 */
using Prism.Mvvm;
using Daltetia.Graphing.Services;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Daltetia.Tune.Charting.Curves
{
	[DebuggerDisplay("Output FIR {Id}")]
	public sealed class OutputFirEqCurveViewModel : ResponseCurveBase
	{
		#region Fields

		private bool _isDisposed;
		private bool _isVisible;
		private Polyline _actualCurve;

		#endregion Fields

		#region Constructors

		public OutputFirEqCurveViewModel(Polyline actualCurve, FrequencyResponseCollection frequencyResponse)
		{
			_actualCurve = actualCurve;
			// The initial state is read from the Polyline so the model matches what is on screen.
			_isVisible = _actualCurve.Visibility == Visibility.Visible;
			FrequencyResponse = frequencyResponse;
		}

		#endregion Constructors

		#region Properties

		public FrequencyResponseCollection FrequencyResponse { get; }

		private void FrequencyResponse_Altered(object sender, EventArgs e)
			=> Application.Current.Dispatcher.Invoke(() => _actualCurve.Points = BuildPoints());

		public override bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				if (SetProperty(ref _isVisible, value))
				{
					_isVisible = value;
					if (value)
					{
						_actualCurve.Visibility = Visibility.Visible;
					}
					else
						_actualCurve.Visibility = Visibility.Hidden;
				}
			}
		}

		public FiniteImpulseResponseCalculator Calculator { get; internal set; }

		public override Shape Curve => _actualCurve;

		#endregion Properties

		#region Methods

		public override void Register(Func<double, double, Point> normalizer, Func<Point, Point> inversePointCalculator)
		{
			PointsNormalizer = normalizer;
			InversePointCalculator = inversePointCalculator;
			FrequencyResponse.Altered += FrequencyResponse_Altered;
			Normalize();
		}

		public override void Normalize()
			=> Application.Current.Dispatcher.Invoke(() => _actualCurve.Points = BuildPoints());

		public PointCollection BuildPoints()
		{
			double? previousYValue;
			double? previousXValue;
			// A hidden curve yields an empty point set, so redraws while hidden clear the line.
			if (FrequencyResponse == null || !IsVisible)
				return new PointCollection();
			previousXValue = default;
			previousYValue = default;
			// Floor for the curve: the minimum of the magnitude axis, or 0 when no ChartStyle is
			// set.
			var yMinCrossingPoint = ChartStyle?.MagnitudeAxis.Min ?? 0;
			var points = new PointCollection(FrequencyResponse.Select(p =>
			{
				// The first sample is paired with itself, so it can never count as a crossing.
				if (!previousYValue.HasValue)
				{
					previousYValue = p.Response;
					previousXValue = p.Frequency;
				}
				if (previousYValue < yMinCrossingPoint && p.Response > yMinCrossingPoint || previousYValue > yMinCrossingPoint && p.Response < yMinCrossingPoint)
				{
					// Line through the previous and current samples in linear frequency. With the
					// previous sample at (1000 Hz, -50), the current one at (2000 Hz, -30) and a
					// floor of -40: m = 0.02, q = -70, and x = 1500 Hz.
					var m = Convert.ToDouble(((previousYValue - p.Response) / (previousXValue - p.Frequency)), CultureInfo.InvariantCulture);
					var q = p.Response - (m * p.Frequency);
					var x = (yMinCrossingPoint - q) / m;
					previousYValue = p.Response;
					previousXValue = p.Frequency;
					// The crossing point replaces the current sample's own point, at log10 of x on
					// the floor.
					return PointsNormalizer(System.Math.Log10(x), yMinCrossingPoint);
				}
				else
				{
					previousXValue = p.Frequency;
					previousYValue = p.Response;
					// Samples below the floor are drawn on it.
					return PointsNormalizer(p.LogFrequency, p.Response < yMinCrossingPoint ? yMinCrossingPoint : p.Response);
				}
			}));
			var firstYPoint = points[0].Y;
			// The closing points at the floor are added only when the curve is not flat.
			// FirstResponse and LastResponse must be set by then.
			if (points.Any(i => System.Math.Abs(i.Y - firstYPoint) > 0))
			{
				points.Insert(0, PointsNormalizer(FirstResponse.LogFrequency, yMinCrossingPoint));
				points.Add(PointsNormalizer(LastResponse.LogFrequency, yMinCrossingPoint));
			}
			return points;
		}

		/// <summary>
		/// Forwards to the other overload, so point drags are rejected with the same message.
		/// </summary>
		public override void Update(Point point)
			=> Update(0, 0);

		public override void Update(double frequency, double gain)
			=> throw new NotSupportedException(Properties.Resources.OutputFIRInteractionNotPermittedExMsg);

		internal FrequencyResponseItem LastResponse { get; set; }

		internal FrequencyResponseItem FirstResponse { get; set; }

		public IMemento Memento { get; set; }

		protected override void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					FrequencyResponse.Altered -= FrequencyResponse_Altered;
				}
				_isDisposed = true;
			}
			base.Dispose(disposing);
		}

		#endregion Methods
	}
}
