/*
 * Builds a fully wired bell equalizer curve view model from quantisation tables and initial
 * settings. Each initial gain, frequency and width is snapped to its table. The curve gets a
 * drag-handle label built on the UI dispatcher and dial cursors that read and write its Gain,
 * Width and Frequency properties. Its response collection is evaluated from biquad coefficients
 * before it is returned. MEF creates a new provider per import, and each Create call creates and
 * disposes its own quantised-value factory export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Session;
using Daltetia.Tune.Charting.Curves;
using Application = System.Windows.Application;

namespace Daltetia.Tune.Charting.Providers
{
    /// <seealso cref="Daltetia.Tune.Charting.IBellCurveViewModelFactory" />
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IBellCurveViewModelFactory))]
    internal sealed class BellCurveViewModelFactoryProvider : IBellCurveViewModelFactory
    {
        /// <summary>
        /// Produces the polyline that draws the curve in the given colours, and is reused across
        /// Create calls on this instance.
        /// </summary>
        private readonly EqCurvePolylineFactory                                                               _polylineFactory;
        /// <summary>
        /// Creates a fresh quantised-value factory export on each Create call, so that export lives
        /// only within the using block.
        /// </summary>
        private readonly ExportFactory<IFindNearestQuantisedDoubleValueProviderFactory> _findNearestQantDblFact;

        /// <summary>
        /// Initializes a new instance of the <see cref="BellCurveViewModelFactoryProvider" /> class.
        /// </summary>
        /// <param name="findNearestQuantDblFact">The quantised factory.</param>
        /// <param name="polylineFactory">The polyline factory.</param>
        [ImportingConstructor]
        public BellCurveViewModelFactoryProvider(ExportFactory<IFindNearestQuantisedDoubleValueProviderFactory> findNearestQuantDblFact,
                                                 EqCurvePolylineFactory                                       polylineFactory)
        {
            _findNearestQantDblFact = findNearestQuantDblFact;
            _polylineFactory        = polylineFactory;
        }

        /// <summary>
        /// Creates the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="label">The label.</param>
        /// <param name="responseRange">The response range.</param>
        /// <param name="colors">The colors.</param>
        /// <param name="chartStyle">The chart style.</param>
        /// <param name="gainQuants">The gain quants.</param>
        /// <param name="freqQuants">The freq quants.</param>
        /// <param name="widthQuants">The width quants.</param>
        /// <param name="initialFrequency">The initial frequency.</param>
        /// <param name="initialGain">The initial gain.</param>
        /// <param name="initialWidth">The initial width.</param>
        /// <param name="isAllPassFilterMode">Whether the curve is in all pass filter mode.</param>
        /// <returns></returns>
        public BellCurveViewModel Create(string                         name,
                                         string                         label,
                                         ResponseFreqRangeCollection    responseRange,
                                         IEqCurveColors                 colors,
                                         ChartStyleInfo                 chartStyle,
                                         IReadOnlyList<IQuantisedItem>  gainQuants,
                                         IReadOnlyList<IQuantisedItem>  freqQuants,
                                         IReadOnlyList<IQuantisedItem>  widthQuants,
                                         double                         initialFrequency,
                                         double                         initialGain,
                                         double                         initialWidth,
                                         bool                           isAllPassFilterMode)
        {
            // The polyline is created before the using block and is kept by the returned view
            // model.
            var polyline = _polylineFactory.Create(colors);

            // Disposing the export context at the end ends the factory export's lifetime. The
            // three filters created from it stay referenced by the returned view model.
            using(var quantisedFactory = _findNearestQantDblFact.CreateExport())
            {
                // Gain, width and frequency filters all use the EqualOrJustAbove policy, each over
                // its own table.
                var gainFilter      = quantisedFactory.Value.Create(FindNearestQuantisedValuePolicy.EqualOrJustAbove, gainQuants);
                var widthFilter     = quantisedFactory.Value.Create(FindNearestQuantisedValuePolicy.EqualOrJustAbove, widthQuants);
                var frequencyFilter = quantisedFactory.Value.Create(FindNearestQuantisedValuePolicy.EqualOrJustAbove, freqQuants);
                var responseCollection = new FrequencyResponseCollection(name, responseRange);

                var calculator = new BellFilterCofficientsCalculator(new BiquadConformalMapFactory());

                var calcGain  = gainFilter.Parse(initialGain);
                var calcFreq  = frequencyFilter.Parse(initialFrequency);
                var calcWidth = widthFilter.Parse(initialWidth);
                // The range point is looked up from the snapped frequency, not the raw initial
                // frequency. Its Frequency, not calcFreq.Value, feeds the coefficient calculation
                // below.
                var rangePoint= responseRange.FindAfterOrDefault(calcFreq.Value);

                // The snapped results are assigned to _width, _gain and _frequency directly rather
                // than through Width, Gain and Frequency. In all-pass mode PreviousAllPassGain
                // starts at 0, otherwise at the snapped gain. FirstResponse and LastResponse call
                // First and Last, which throw if the response collection is empty.
                var result = new BellCurveViewModel(polyline,
                                                    colors,
                                                    responseCollection,
                                                    new CurveFillChangeNotificationProvider(colors, calcGain.Value))
                {
                    Name                     = name,
                    RangePoint               = rangePoint,
                    FirstResponse            = responseCollection.First(),
                    LastResponse             = responseCollection.Last(),
                    ChartStyle               = chartStyle,
                    GainFilter               = gainFilter,
                    WidthFilter              = widthFilter,
                    FrequencyFilter          = frequencyFilter,
                    ResponseRange            = responseRange,
                    Calculator               = calculator,
                    _width                   = calcWidth,
                    _gain                    = calcGain,
                    _frequency               = calcFreq,
                    PreviousAllPassGain      = isAllPassFilterMode ? 0:calcGain.Value
                };

                // Dispatcher.Invoke constructs the label on the application's dispatcher thread
                // and blocks until it is done, so Create can be called from another thread as long
                // as Application.Current exists.
                var label_ = Application.Current.Dispatcher.Invoke(() => new CurveDragHandleLabel(result,colors));
                result.Attach(label_);
                result.IsAllPassFilterMode = isAllPassFilterMode;

                // Each cursor reads and writes a property of result through the lambdas, so moving
                // a cursor updates Gain, Width or Frequency. The gain cursor uses a different
                // provider type from the other two.
                var gainCursor      = new DoubleDialCursorProvider_APFTemporaryHack(gainQuants, () => result.Gain, v => result.Gain = v);
                var widthCursor     = new DoubleDialCursorProvider(widthQuants, () => result.Width, v => result.Width = v);
                var frequencyCursor = new DoubleDialCursorProvider(freqQuants, () => result.Frequency, v => result.Frequency = v);

                result.GainCursor      = gainCursor;
                result.WidthCursor     = widthCursor;
                result.FrequencyCursor = frequencyCursor;

                // Each cursor starts at the table index of its snapped value, so a dial shows the
                // same entry the view model holds.
                gainCursor.Index      = calcGain.Index;
                widthCursor.Index     = calcWidth.Index;
                frequencyCursor.Index = calcFreq.Index;

                // Coefficients are computed from the range point's frequency together with the
                // snapped gain and width.
                var biquads = calculator.Calc(result.RangePoint.Frequency, calcGain.Value, calcWidth.Value);
                
                // The response is filled before the view model is returned, so a caller gets a
                // computed curve without changing any setting.
                responseCollection.Evaluate(biquads);
                return result;
            }


        }
    }
}
