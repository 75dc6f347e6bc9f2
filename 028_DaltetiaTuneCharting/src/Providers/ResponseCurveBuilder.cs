/*
 * Creates the view models and WPF polylines for output FIR curves, summed response curves and
 * their thumbnails. Polylines are created on the UI dispatcher, and each takes its Uid from the
 * polyline factory's next name. Thumbnails register a point mapping that keeps the log frequency
 * and sets y to 0.0. Clone rebuilds a thumbnail with a new polyline and the same response
 * collection.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

using Daltetia.Graphing.Services;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.Tune.Charting.Providers
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class ResponseCurveBuilder
	{
		private readonly EqCurvePolylineFactory _polylineFactory;

		[ImportingConstructor]
		internal ResponseCurveBuilder(EqCurvePolylineFactory polylineFactory)
		{
			_polylineFactory = polylineFactory;
		}

		public OutputFirEqCurveViewModel CreateOutputFirEqCurve(
			string name,
			string label,
			IEqCurveColors colors,
			ResponseFreqRangeCollection responseRange,
			ChartStyleInfo chartStyle)
		{
			var actualCurve = _polylineFactory.Create(colors);

			var frequencyResponse = new FrequencyResponseCollection(
				name,
				responseRange);

			// Built synchronously on the UI thread. First and Last throw if the response
			// collection is empty.
			var viewModel = System.Windows.Application.Current.Dispatcher.Invoke(() => new OutputFirEqCurveViewModel(
				actualCurve,
				frequencyResponse)
			{
				Name = name,
				FirstResponse = frequencyResponse.First(),
				LastResponse = frequencyResponse.Last(),
				Calculator = new FiniteImpulseResponseCalculator(responseRange),
				ChartStyle = chartStyle
			});

			return viewModel;
		}

		public SumEqCurve CreateSumCurve(
			string name,
			string label,
			SolidColorBrush lineBrush,
			SummedFrequencyResponseCollection responses,
			ChartStyleInfo chartStyle,
			double minResponse,
			double maxResponse)
		{
			// Unlike the thumbnail below, the stroke is 2.0 and no margin is set. The view model
			// itself is built off the dispatcher.
			var actualCurve = System.Windows.Application.Current.Dispatcher.Invoke(() => new Polyline
			{
				Uid = _polylineFactory.NextName(),
				Stroke = lineBrush,
				Fill = Brushes.Transparent,
				StrokeThickness = 2.0,
				StrokeLineJoin = PenLineJoin.Round,
				SnapsToDevicePixels = true,
				UseLayoutRounding = true,
				ToolTip = label,
				ClipToBounds = true,
				Visibility = Visibility.Visible
			});

			var viewModel = new SumEqCurve(
				actualCurve,
				responses)
			{
				Name = name,
				MinResponse = minResponse,
				MaxResponse = maxResponse,
				ChartStyle = chartStyle
			};

			return viewModel;
		}

		public SumEqThumbnailCurve CreateThumbnailSumCurve(
			string name,
			string label,
			SolidColorBrush lineBrush,
			SummedFrequencyResponseCollection responses,
			double minResponse,
			double maxResponse)
		{
			var actualCurve = System.Windows.Application.Current.Dispatcher.Invoke(() => new Polyline
			{
				Uid = _polylineFactory.NextName(),
				Stroke = lineBrush,
				Fill = Brushes.Transparent,
				StrokeThickness = 2.5,
				StrokeLineJoin = System.Windows.Media.PenLineJoin.Round,
				SnapsToDevicePixels = true,
				UseLayoutRounding = true,
				ToolTip = label,
				ClipToBounds = true,
				Margin = new Thickness(0, 0, 0, 0),
				Visibility = System.Windows.Visibility.Visible
			});

			var viewModel = new SumEqThumbnailCurve(
				actualCurve,
				responses)
			{
				Name = name,
				MinResponse = minResponse,
				MaxResponse = maxResponse,
			};

			// Each point is drawn at its log frequency with y fixed at 0.0, and the second
			// function passes points through unchanged.
			viewModel.Register(
				(logFreq, response) => new Point(logFreq, 0.0),
				p => p);

			return viewModel;
		}

		public SumEqThumbnailCurve Clone(SumEqThumbnailCurve thumbnail)
		{
			// The source polyline's properties are read inside the Invoke, since WPF objects are
			// tied to the dispatcher thread that created them.
			var actualCurve = System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				var line = new Polyline
				{
					Uid = _polylineFactory.NextName(),
					Stroke = thumbnail.Curve.Stroke,
					Fill = Brushes.Transparent,
					StrokeThickness = thumbnail.Curve.StrokeThickness,
					StrokeLineJoin = thumbnail.Curve.StrokeLineJoin,
					SnapsToDevicePixels = thumbnail.Curve.SnapsToDevicePixels,
					UseLayoutRounding = thumbnail.Curve.UseLayoutRounding,
					ToolTip = thumbnail.Curve.ToolTip,
					ClipToBounds = thumbnail.Curve.ClipToBounds,
					Margin = new Thickness(
						thumbnail.Curve.Margin.Left,
						thumbnail.Curve.Margin.Top,
						thumbnail.Curve.Margin.Right,
						thumbnail.Curve.Margin.Bottom),
					Visibility = thumbnail.Curve.Visibility
				};

				return line;
			});

			// The new thumbnail shares the source's FrequencyResponse collection, so both reflect
			// the same summed data.
			var viewModel = new SumEqThumbnailCurve(
				actualCurve,
				thumbnail.FrequencyResponse)
			{
				Name = thumbnail.Name,
				MinResponse = thumbnail.MinResponse,
				MaxResponse = thumbnail.MaxResponse
			};

			// The new instance gets no registration from the source, so the same mapping as in
			// CreateThumbnailSumCurve is applied again.
			viewModel.Register(
				(logFreq, response) => new Point(logFreq, 0.0),
				p => p);

			return viewModel;
		}
	}
}
