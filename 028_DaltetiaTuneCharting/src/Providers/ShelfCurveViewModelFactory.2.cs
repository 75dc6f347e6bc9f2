/*
 * Builds the chart view models for a low-shelf curve, a high-shelf curve and a high-shelf variant
 * whose slope is fixed. Each create method follows the same path. It snaps the starting gain,
 * frequency and slope onto their quantised lists and fills a new view model with the snapped
 * results. It then creates the drag-handle label on the WPF dispatcher and wires dial cursors that
 * read and write the view model's properties. Finally it computes shelf coefficients once and
 * evaluates them into the response collection before handing the calculator to the view model.
 */
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Tune.Charting.Curves;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace Daltetia.Tune.Charting.Providers
{
    /// <summary>
    /// Exported to MEF under the interface; NonShared means every import receives its own factory
    /// instance rather than one shared across the container.
    /// </summary>
    [Export(typeof(IShelfCurveViewModelFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ShelfCurveViewModelFactory : IShelfCurveViewModelFactory
    {
        /// <summary>
        /// Constructed directly in the constructor rather than imported, so each factory instance
        /// owns its own coefficient calculator factory.
        /// </summary>
        private readonly Graphing.Services.ShelfFilterCofficientsCalculatorFactory _shelfFilterFactory;
        private readonly EqCurvePolylineFactory _polylineFactory;
        /// <summary>
        /// Each create method calls CreateExport on this for a fresh lookup factory and disposes
        /// that export when its using block ends.
        /// </summary>
        private readonly ExportFactory<IFindNearestQuantisedDoubleValueProviderFactory> _findNearestQantDblFact;

        [ImportingConstructor]
        public ShelfCurveViewModelFactory(
            ExportFactory<IFindNearestQuantisedDoubleValueProviderFactory> findNearestQantDblFact,
            EqCurvePolylineFactory polylineFactory)
        {
            _shelfFilterFactory = new Graphing.Services.ShelfFilterCofficientsCalculatorFactory();
            _findNearestQantDblFact = findNearestQantDblFact;
            _polylineFactory = polylineFactory;
        }

        /// <summary>
        /// Returns a low-shelf view model whose response curve has already been evaluated from the
        /// snapped starting values.
        /// </summary>
        public LowShelfEqCurveViewModel CreateLowShelfCurve(
            string name,
            string label,
            IEqCurveColors colors,
            ChartStyleInfo chartStyle,
            ResponseFreqRangeCollection responseRange,
            System.Collections.Generic.IReadOnlyList<Daltetia.Data.IQuantisedItem> gainQuants,
            System.Collections.Generic.IReadOnlyList<Daltetia.Data.IQuantisedItem> freqQuants,
            System.Collections.Generic.IReadOnlyList<Daltetia.Data.IQuantisedItem> slopeQuants,
            double initialFrequency, double initialGain, double initialSlope, bool flattenVisible
        )
        {
            var polyline = _polylineFactory.Create(colors);
            using (var findFact = _findNearestQantDblFact.CreateExport())
            {
                // Gain, slope and frequency each get their own lookup over their own quantised
                // list, all with the SearchUp policy.
                var gainFilter = findFact.Value.Create(FindNearestQuantisedValuePolicy.SearchUp, gainQuants);
                var slopeFilter = findFact.Value.Create(FindNearestQuantisedValuePolicy.SearchUp, slopeQuants);
                var freqFilter = findFact.Value.Create(FindNearestQuantisedValuePolicy.SearchUp, freqQuants);
                var responseCollection = new FrequencyResponseCollection(name, responseRange);
                // Each Parse result carries Value, the snapped number, and Index, its position in
                // the list; Index later seeds the matching dial cursor so dial and curve start on
                // the same step.
                var initGain = gainFilter.Parse(initialGain);
                var initFreq = freqFilter.Parse(initialFrequency);
                var initSlope = slopeFilter.Parse(initialSlope);
                // The range point is found from the snapped frequency, not the raw
                // initialFrequency, and its Frequency is what the coefficients are computed from.
                var rangePoint = responseRange.FindAfterOrDefault(initFreq.Value);

                // The fill provider starts at the snapped gain; FirstResponse and LastResponse
                // need a non-empty response collection, and the backing fields receive the parsed
                // items themselves, index included, instead of going through the Gain, Slope and
                // Frequency setters.
                var item = new LowShelfEqCurveViewModel(polyline, colors, responseCollection, new CurveFillChangeNotificationProvider(colors, initGain.Value))
                {
                    Name = name,
					FirstResponse = responseCollection.First(),
					LastResponse = responseCollection.Last(),
					ChartStyle = chartStyle,
					_slope = initSlope,
					_frequency = initFreq,
					_gain = initGain,
					SlopeFilter = slopeFilter,
					FrequencyFilter = freqFilter,
					GainFilter = gainFilter,
					RangePoint = rangePoint,
					ResponseRange = responseRange,
				};

				// Dispatcher.Invoke runs the label constructor synchronously on the UI thread and
				// returns the label, so the label belongs to that thread wherever this factory is
				// called from; it needs the finished item and a running Application.Current.
				var label2 = Application.Current.Dispatcher.Invoke(() => new CurveDragHandleLabel(item, colors));
                item.Attach(label2);

                // The cursor lambdas capture item and go through its properties, so moving a dial
                // changes the view model exactly as setting the property would; each starts at its
                // snapped index.
                var gainCursor = new Core.Behaviors.DoubleDialCursorProvider(gainQuants, () => item.Gain, v => item.Gain = v) { Index = initGain.Index };
                var slopeCursor = new Core.Behaviors.DoubleDialCursorProvider(slopeQuants, () => item.Slope, v => item.Slope = v) { Index = initSlope.Index };
                var freqCursor = new Core.Behaviors.DoubleDialCursorProvider(freqQuants, () => item.Frequency, v => item.Frequency = v) { Index = initFreq.Index };

                item.GainCursor = gainCursor;
                item.SlopeCursor = slopeCursor;
                item.FrequencyCursor = freqCursor;

                // Second-order low-shelf calculator, built with a biquad conformal map factory.
                var calc = _shelfFilterFactory.CreateLowShelf(
                    isFirstOrder: false,
                    new BiquadConformalMapFactory()
                );
                // Coefficients are computed once from the starting values and evaluated into the
                // collection, so the curve has points before any dial or drag changes it.
                var cofs = calc.Calc(rangePoint.Frequency, initGain.Value, initSlope.Value);

                responseCollection.Evaluate(cofs);

                // The calculator is handed over only after the initial evaluation, which used the
                // local calc directly.
                item.Calculator = calc;

                return item;
            }
        }



        /// <summary>
        /// Same sequence as the low-shelf method, differing in the view model type, the high-shelf
        /// calculator and the console line written after the label is attached.
        /// </summary>
        public HighShelfEqCurveViewModel CreateHighShelfCurve(string name, string label, IEqCurveColors colors,
            ChartStyleInfo chartStyle, ResponseFreqRangeCollection responseRange,
            System.Collections.Generic.IReadOnlyList<Daltetia.Data.IQuantisedItem> gainQuants,
            System.Collections.Generic.IReadOnlyList<Daltetia.Data.IQuantisedItem> freqQuants,
            System.Collections.Generic.IReadOnlyList<Daltetia.Data.IQuantisedItem> slopeQuants,
			double initialFrequency, double initialGain, double initialSlope, bool flattenVisible
        )
        {
            var polyline = _polylineFactory.Create(colors);
            using (var findFact = _findNearestQantDblFact.CreateExport())
            {
                var gainFilter = findFact.Value.Create(FindNearestQuantisedValuePolicy.SearchUp, gainQuants);
                var slopeFilter = findFact.Value.Create(FindNearestQuantisedValuePolicy.SearchUp, slopeQuants);
                var freqFilter = findFact.Value.Create(FindNearestQuantisedValuePolicy.SearchUp, freqQuants);
                var responseCollection = new FrequencyResponseCollection(name, responseRange);
                var initGain = gainFilter.Parse(initialGain);
                var initFreq = freqFilter.Parse(initialFrequency);
                var initSlope = slopeFilter.Parse(initialSlope);
                var rangePoint = responseRange.FindAfterOrDefault(initFreq.Value);

                var item = new HighShelfEqCurveViewModel(polyline, colors, responseCollection, new CurveFillChangeNotificationProvider(colors, initGain.Value))
                {
                    Name = name,
					FirstResponse = responseCollection.First(),
					LastResponse = responseCollection.Last(),
					ChartStyle = chartStyle,
					_slope = initSlope,
					_frequency = initFreq,
					_gain = initGain,
					SlopeFilter = slopeFilter,
					FrequencyFilter = freqFilter,
					GainFilter = gainFilter,
					RangePoint = rangePoint,
					ResponseRange = responseRange,
				};

                var label2 = Application.Current.Dispatcher.Invoke(() => new CurveDragHandleLabel(item, colors));
                item.Attach(label2);

				// Writes the curve name and the view model's Id once the label is attached.
				System.Console.WriteLine(name + " / " + item.Id + " created");

				var gainCursor = new Core.Behaviors.DoubleDialCursorProvider(gainQuants, () => item.Gain, v => item.Gain = v) { Index = initGain.Index };
                var slopeCursor = new Core.Behaviors.DoubleDialCursorProvider(slopeQuants, () => item.Slope, v => item.Slope = v) { Index = initSlope.Index };
                var freqCursor = new Core.Behaviors.DoubleDialCursorProvider(freqQuants, () => item.Frequency, v => item.Frequency = v) { Index = initFreq.Index };

                item.GainCursor = gainCursor;
                item.SlopeCursor = slopeCursor;
                item.FrequencyCursor = freqCursor;

                var calc = _shelfFilterFactory.CreateHighShelf(
                    isFirstOrder: false,
                    new BiquadConformalMapFactory()
                );
                var cofs = calc.Calc(rangePoint.Frequency, initGain.Value, initSlope.Value);

                responseCollection.Evaluate(cofs);

                item.Calculator = calc;

                return item;
            }
        }


        /// <summary>
        /// Takes no starting slope: the slope is fixed, and isEnabled is applied both in the
        /// initializer and after the calculator is assigned.
        /// </summary>
        public InputFirHighShelfEqCurveViewModel CreateInputFirHighShelfCurve(string name, string label, IEqCurveColors colors,
            ChartStyleInfo chartStyle, ResponseFreqRangeCollection responseRange,
            System.Collections.Generic.IReadOnlyList<Daltetia.Data.IQuantisedItem> gainQuants,
            System.Collections.Generic.IReadOnlyList<Daltetia.Data.IQuantisedItem> freqQuants,
            System.Collections.Generic.IReadOnlyList<Daltetia.Data.IQuantisedItem> slopeQuants,
			double initialFrequency, double initialGain, bool isEnabled
        )
        {
            var polyline = _polylineFactory.Create(colors);
            using (var findFact = _findNearestQantDblFact.CreateExport())
            {
                var gainFilter = findFact.Value.Create(FindNearestQuantisedValuePolicy.SearchUp, gainQuants);
                var slopeFilter = findFact.Value.Create(FindNearestQuantisedValuePolicy.SearchUp, slopeQuants);
                var freqFilter = findFact.Value.Create(FindNearestQuantisedValuePolicy.SearchUp, freqQuants);
                var responseCollection = new FrequencyResponseCollection(name, responseRange);
                var initGain = gainFilter.Parse(initialGain);
                var initFreq = freqFilter.Parse(initialFrequency);
				// The fixed 12.0 is snapped through slopeQuants like any other value, so the
				// stored slope is whatever entry the SearchUp lookup returns for 12.0.
				var firSlope = slopeFilter.Parse(12.0);
                var rangePoint = responseRange.FindAfterOrDefault(initFreq.Value);

                // No SlopeFilter or slope cursor is set, so nothing on this view model can move
                // the fixed slope.
                var item = new InputFirHighShelfEqCurveViewModel(polyline, colors, responseCollection, new CurveFillChangeNotificationProvider(colors, initGain.Value))
                {
                    Name = name,
					FirstResponse = responseCollection.First(),
					LastResponse = responseCollection.Last(),
					ChartStyle = chartStyle,
					FrequencyFilter = freqFilter,
					GainFilter = gainFilter,
					RangePoint = rangePoint,
					ResponseRange = responseRange,
					_firSlope = firSlope,
					_frequency = initFreq,
					_gain = initGain,
					_isEnabled = isEnabled,
				};

                var label2 = Application.Current.Dispatcher.Invoke(() => new CurveDragHandleLabel(item, colors));
                item.Attach(label2);
				System.Console.WriteLine(name + " / " + item.Id + " created");

				// Only gain and frequency get dial cursors here.
				var gainCursor = new Core.Behaviors.DoubleDialCursorProvider(gainQuants, () => item.Gain, v => item.Gain = v) { Index = initGain.Index };
                var freqCursor = new Core.Behaviors.DoubleDialCursorProvider(freqQuants, () => item.Frequency, v => item.Frequency = v) { Index = initFreq.Index };

                item.GainCursor = gainCursor;
                item.FrequencyCursor = freqCursor;

                var calc = _shelfFilterFactory.CreateHighShelf(
                    isFirstOrder: false,
                    new BiquadConformalMapFactory()
                );
                // The snapped fixed slope stands in for a user-chosen slope when computing the
                // initial coefficients.
                var cofs = calc.Calc(rangePoint.Frequency, initGain.Value, firSlope.Value);

                responseCollection.Evaluate(cofs);

                item.Calculator = calc;
				// The initializer only wrote _isEnabled; this assigns the property again after
				// Calculator is in place.
				item.IsEnabled = isEnabled;

				return item;
            }
        }
    }
}
