/*
 * Builds a fully wired high-pass curve view model for an input channel. It snaps the requested
 * frequency onto the quantised frequency list, picks the matching high-pass filter, builds the
 * view model and its drag label on the UI thread, then adds dial cursors for frequency and filter.
 * The second quantised frequency is the "out" limit, and a curve at or below it starts in the out
 * state. The steps run in a fixed order: the label is attached, the filter cursor situated and the
 * response computed before the cursors are assigned.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.Tune.Charting.Providers
{
	[Export(typeof(IInputHighPassCurveViewModelFactory))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class InputHighPassCurveViewModelFactory : IInputHighPassCurveViewModelFactory
	{
		/// <summary>
		/// Supplies a short-lived factory for nearest-value providers on each call, and the export
		/// is disposed right after use.
		/// </summary>
		private readonly ExportFactory<IFindNearestQuantisedDoubleValueProviderFactory> _findNearestQantDblFact;

		private readonly EqCurvePolylineFactory _polylineFactory;

		private readonly IInputEqCurvesBrushFactory _brushFactory;

		[ImportingConstructor]
		public InputHighPassCurveViewModelFactory(
			ExportFactory<IFindNearestQuantisedDoubleValueProviderFactory> findNearestQantDblFact,
			EqCurvePolylineFactory polylineFactory,
			IInputEqCurvesBrushFactory brushFactory)
		{
			_findNearestQantDblFact = findNearestQantDblFact;

			_polylineFactory = polylineFactory;

			_brushFactory = brushFactory;
		}

		public InputHighPassCurveViewModel Create(
			string name,
			string label,
			ChartStyleInfo chartStyle,
			ResponseFreqRangeCollection responseRange,
			double minResponse,
			System.Collections.Generic.IReadOnlyList<IQuantisedItem> freqQuants,
			double initialFrequency,
			System.Collections.Generic.IReadOnlyList<ISupportedFilter> highPassFilters,
			int initialFilterId)
		{
			var colors = _brushFactory.CreateHighPassBrushes();
			var actualCurve = _polylineFactory.Create(colors);
			var coeffCalculator = new XoverCoefficientsCalculator(
				new BiquadConformalMapFactory());

			// Needs at least two quantised frequencies, and the second must be an
			// IQuantisedDoubleValue, or First or the cast throws. For example, with steps 10, 20,
			// 40 the out frequency is 20.
			var outFrequency = (IQuantisedDoubleValue)freqQuants
				.Skip(1)
				.First();

			// With those steps, an initial frequency of 15 or 20 starts the curve out, while 25
			// does not.
			var isOut = initialFrequency <= outFrequency.Value;

			IFindNearestQuantisedDoubleValueProvider findNearestFreq;
			// Only the created provider is kept, and it is still used after its export lifetime is
			// disposed.
			using (var factory = _findNearestQantDblFact.CreateExport())
			{
				findNearestFreq = factory.Value.Create(
					FindNearestQuantisedValuePolicy.EqualOrClosest,
					freqQuants);
			}

			// Snaps the requested frequency onto the nearest quantised step using the closest policy.
			var actualFrequency = findNearestFreq.Parse(initialFrequency);

			var frequencyResponse = new FrequencyResponseCollection(
				name,
				responseRange);

			var rangePoint = responseRange.FindAfterOrDefault(actualFrequency.Value);

			// Minimal logic to fall back onto the first supported filter if it was not found in the collection.
			var selectedFilter = highPassFilters.First();
			// An empty filter list already throws at First above. When several filters share the
			// id, the last match wins.
			foreach (var filter in highPassFilters)
			{
				if (filter.DeviceValue == initialFilterId)
				{
					selectedFilter = filter;
				}
			}

			// Built synchronously on the UI dispatcher because it takes WPF brushes and the
			// polyline, so Application.Current must be non-null. FirstResponse throws if no entry
			// reaches minResponse.
			var viewModel = System.Windows.Application.Current.Dispatcher.Invoke(() => new InputHighPassCurveViewModel(
				actualCurve,
				colors.RestingStroke,
				colors.InputFocusStroke,
				frequencyResponse,
				colors.PositiveHighlightedInnerFill)
			{
				Name = name,
				FirstResponse = frequencyResponse.First(i => i.Response >= minResponse),
				LastResponse = frequencyResponse.Last(),
				ChartStyle = chartStyle,
				MinResponse = minResponse,
				FrequencyOutLimit = outFrequency,
				FrequencyFilter = findNearestFreq,
				SupportedFilters = highPassFilters,
				Calculator = coeffCalculator,
				OutFrequency = outFrequency.Value,
				_filter = selectedFilter,
				_frequency = actualFrequency,
				_isOut = isOut,
				RangePoint = responseRange.FindAfterOrDefault(actualFrequency.Value),
				ResponseRange = responseRange,
			});

			var label1 = System.Windows.Application.Current.Dispatcher.Invoke(
				() => new CurveDragHandleLabel(
					viewModel,
					colors));

			viewModel.Attach(label1);

			// Index starts the frequency dial on the snapped step, so the dial lines up with the
			// view model's frequency.
			var frequencyCursorProvider = new DoubleDialCursorProvider(
				freqQuants,
				() => viewModel.Frequency,
				v => viewModel.Frequency = v)
			{
				Index = actualFrequency.Index
			};

			var filterCursorProvider = new IndexedDialCursorProvider<ISupportedFilter>(
				highPassFilters,
				() => viewModel.Filter,
				v => viewModel.Filter = v);
			filterCursorProvider.Situate();

			viewModel.ComputeResponse();

			viewModel.FrequencyDialCursor = frequencyCursorProvider;
			viewModel.SupportedFiltersCursor = filterCursorProvider;

			return viewModel;
		}
	}
}
