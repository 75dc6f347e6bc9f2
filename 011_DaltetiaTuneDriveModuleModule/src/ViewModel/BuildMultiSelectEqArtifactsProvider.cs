/*
 * Builds the curves and parameter view models for multi-value EQ editing of one output channel.
 * Create walks the channel's EQ parameters in a fixed order: the lowest-index low shelf, every
 * bell in ascending index, then the lowest-index high shelf. For each one it reads the channel's
 * entities for value steps, looks up the matching device defaults for start values, makes a curve
 * through a factory export that lives only for that step, and wraps the curve in a parameter view
 * model. Every curve's frequency response is collected, and a summed response subscribes to them
 * all and gets a final curve. With two bells, Points holds six entries and Curves holds five.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Security;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Charting.Providers;
using Prism.Events;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Builds the EQ curves and parameter view models shown when several output channels are
    /// selected: one low shelf, the bells, one high shelf and their sum. The curves take their
    /// steps from the first selected channel and start at the device defaults.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class BuildMultiSelectEqArtifactsProvider
    {
        private readonly IEventAggregator _eva;
        private readonly SharedCurveGraphingConfiguration _graphingConfig;
        /// <summary>
        /// Each CreateExport call below yields a factory used for one curve and disposed at the end
        /// of its using block. The curve it made is still kept in the Result after that.
        /// </summary>
        private readonly ExportFactory<IShelfCurveViewModelFactory> _shelfCurveFactory;
        private readonly ExportFactory<IBellCurveViewModelFactory> _bellCurveFactory;
        private readonly IDefaultDeviceValuesProvider _defaultDeviceValues;
        /// <summary>
        /// Not used here; it is handed to every parameter view model.
        /// </summary>
        private readonly ExportFactory<IIsConcealedProvider> _isConcealedExportFactory;
        private readonly ResponseCurveBuilder _curveBuilder;
        private readonly IOutputEqCurvesBrushFactory _brushFactory;

        [ImportingConstructor]
        public BuildMultiSelectEqArtifactsProvider(IEventAggregator eva,
                                                   SharedCurveGraphingConfiguration graphingConfig,
                                                   ExportFactory<IShelfCurveViewModelFactory> shelfCurveFactory,
                                                   ExportFactory<IBellCurveViewModelFactory> bellCurveFactory,
                                                   IDefaultDeviceValuesProvider defaultDeviceValues,
                                                   ExportFactory<IIsConcealedProvider> isConcealedExportFactory,
                                                   ResponseCurveBuilder curveBuilder,
                                                   IOutputEqCurvesBrushFactory brushFactory)
        {
            _eva = eva;
            _graphingConfig = graphingConfig;
            _shelfCurveFactory = shelfCurveFactory;
            _bellCurveFactory = bellCurveFactory;
            _defaultDeviceValues = defaultDeviceValues;
            _isConcealedExportFactory = isConcealedExportFactory;
            _curveBuilder = curveBuilder;
            _brushFactory = brushFactory;
        }

        /// <summary>
        /// Every read returns a fresh clone of the configured EQ range, so the low shelf, each bell
        /// and the high shelf each get a range object of their own.
        /// </summary>
        private ResponseFreqRangeCollection Range => (ResponseFreqRangeCollection)_graphingConfig.EqResponseRange.Clone();

        public Result Create(IOutputDspModel channel)
        {
            // Fetched once; every default lookup below, for shelves and bells alike, reads from
            // this one set.
            var defaults = _defaultDeviceValues.FetchDefault();
            var style = _graphingConfig.EqChartStyle;
            var points = new List<object>();
            var curves = new List<ResponseCurveBase>();
            var responses = new List<FrequencyResponseCollection>();

            // First throws InvalidOperationException if the channel has no low shelf. If it has
            // several, only the lowest index is used.
            var lowShelf = channel.EqCurveParameters.OfType<LowShelfEqParameters>().OrderBy(i => i.Index).First();
            var lowPicker = new EntityPickerProvider(lowShelf.Values);
            var lowFrequency = lowPicker.FetchOne<EqLowShelfFrequencyOutput>();
            var lowGain = lowPicker.FetchOne<EqLowShelfGainOutput>();
            var lowSlope = lowPicker.FetchOne<EqLowShelfSlopeOutput>();
            // Defaults are looked up by the method and object number of this channel's own entity,
            // so each default answers the same parameter address as the value it seeds.
            var lowFrequencyDefault = defaults.GetSpecific<EqLowShelfFrequencyOutput>(lowFrequency.MethodNumber, lowFrequency.ObjectNumber);
            var lowGainDefault = defaults.GetSpecific<EqLowShelfGainOutput>(lowGain.MethodNumber, lowGain.ObjectNumber);
            var lowSlopeDefault = defaults.GetSpecific<EqLowShelfSlopeOutput>(lowSlope.MethodNumber, lowSlope.ObjectNumber);
            var lowColors = _brushFactory.CreateLowShelfBrushes();
            MultiValueOutputLowShelfCurveParamViewModel lowShelfParams;
            using (var lifetime = _shelfCurveFactory.CreateExport())
            {
                // Value steps come from this channel's QuantisedValues, while the start frequency,
                // gain and slope come from the defaults rather than from the channel's current
                // values.
                var curve = lifetime.Value.CreateLowShelfCurve("Tune/Multi-Out/Low Shelf", "Multi-value Low Shelf", lowColors, style, Range,
                    lowGain.QuantisedValues, lowFrequency.QuantisedValues, lowSlope.QuantisedValues,
                    lowFrequencyDefault.Value, lowGainDefault.Value, lowSlopeDefault.Value, true);
                // The view model keeps the default entities, not the channel's, so edits made here
                // start from and act on default values.
                lowShelfParams = new MultiValueOutputLowShelfCurveParamViewModel(lowShelf.Index, curve, lowFrequencyDefault, lowGainDefault, lowSlopeDefault, _isConcealedExportFactory)
                {
                    Title = "Low",
                    CurveColor = lowColors.RestingStroke,
                    CurveColorHighOpacity = lowColors.InputFocusStroke
                };
                // Collected in the same order as curves, so the summed response covers every curve
                // except the sum itself.
                responses.Add(curve.FrequencyResponse);
                curves.Add(curve);
            }
            // Points is a display list: shelf label, low shelf, bell label, bells, high shelf. The
            // sum curve has no entry here.
            points.Add(new ShelfLabelViewModel());
            points.Add(lowShelfParams);

            points.Add(new BellLabelViewModel());
            // Bell defaults come as whole collections and are matched to the channel's bells by
            // Index below.
            var bellFrequencies = defaults.GetGarsanixTypeCollection<BellFrequencyOutput>();
            var bellGains = defaults.GetGarsanixTypeCollection<BellGainOutput>();
            var bellWidths = defaults.GetGarsanixTypeCollection<BellWidthOutput>();
            var bells = new Dictionary<int, MultiValueOutputBellResponseCurveParamViewModel>();
            // Ascending index order sets both the order of the points and the order of the curves.
            // A channel with no bells yields only the shelves, and the sum then covers just the
            // two shelf responses.
            foreach (var bell in channel.EqCurveParameters.OfType<BellEqParameters>().OrderBy(i => i.Index))
            {
                var picker = new EntityPickerProvider(bell.Values);
                var frequency = picker.FetchOne<BellFrequencyOutput>();
                var gain = picker.FetchOne<BellGainOutput>();
                var width = picker.FetchOne<BellWidthOutput>();
                // First throws if the defaults have no bell with this index.
                var frequencyDefault = bellFrequencies.First(i => i.Index == bell.Index);
                var gainDefault = bellGains.First(i => i.Index == bell.Index);
                var widthDefault = bellWidths.First(i => i.Index == bell.Index);
                var colors = _brushFactory.CreateBellBrushes(bell.Index);
                using (var lifetime = _bellCurveFactory.CreateExport())
                {
                    // Names are one-based. Bell index 0 becomes "Multi-Value Bell 1" with label
                    // "1".
                    var curve = lifetime.Value.Create($"Multi-Value Bell {bell.Index + 1}", (bell.Index + 1).ToString(), Range, colors, style,
                        gain.QuantisedValues, frequency.QuantisedValues, width.QuantisedValues,
                        frequencyDefault.Value, gainDefault.Value, widthDefault.Value, false);
                    // Only bells are made visible here; the shelf curves keep whatever visibility
                    // their factory gave them.
                    curve.IsVisible = true;
                    var vm = new MultiValueOutputBellResponseCurveParamViewModel(bell.Index, curve, frequencyDefault, gainDefault, widthDefault, _isConcealedExportFactory)
                    {
                        Title = $"{bell.Index + 1}",
                        CurveColor = colors.RestingStroke,
                        CurveColorHighOpacity = colors.InputFocusStroke
                    };
                    // Dictionary.Add throws ArgumentException if two bells share an index, so
                    // indices must be unique per channel.
                    bells.Add(bell.Index, vm);
                    points.Add(vm);
                    responses.Add(curve.FrequencyResponse);
                    curves.Add(curve);
                }
            }

            // Same rule as the low shelf: First throws if there is none, and only the lowest index
            // is used.
            var highShelf = channel.EqCurveParameters.OfType<HighShelfEqParameters>().OrderBy(i => i.Index).First();
            var highPicker = new EntityPickerProvider(highShelf.Values);
            var highFrequency = highPicker.FetchOne<EqHighShelfFrequencyOutput>();
            var highGain = highPicker.FetchOne<EqHighShelfGainOutput>();
            var highSlope = highPicker.FetchOne<EqHighShelfSlopeOutput>();
            var highFrequencyDefault = defaults.GetSpecific<EqHighShelfFrequencyOutput>(highFrequency.MethodNumber, highFrequency.ObjectNumber);
            var highGainDefault = defaults.GetSpecific<EqHighShelfGainOutput>(highGain.MethodNumber, highGain.ObjectNumber);
            var highSlopeDefault = defaults.GetSpecific<EqHighShelfSlopeOutput>(highSlope.MethodNumber, highSlope.ObjectNumber);
            var highColors = _brushFactory.CreateHighShelfBrushes();
            MultiValueOutputHighShelfCurveParamViewModel highShelfParams;
            using (var lifetime = _shelfCurveFactory.CreateExport())
            {
                var curve = lifetime.Value.CreateHighShelfCurve("Tune/Multi-Out/High Shelf", "Multi-value High Shelf", highColors, style, Range,
                    highGain.QuantisedValues, highFrequency.QuantisedValues, highSlope.QuantisedValues,
                    highFrequencyDefault.Value, highGainDefault.Value, highSlopeDefault.Value, true);
                highShelfParams = new MultiValueOutputHighShelfCurveParamViewModel(highShelf.Index, curve, highFrequencyDefault, highGainDefault, highSlopeDefault, _isConcealedExportFactory)
                {
                    Title = "High",
                    CurveColor = highColors.RestingStroke,
                    CurveColorHighOpacity = highColors.InputFocusStroke
                };
                responses.Add(curve.FrequencyResponse);
                curves.Add(curve);
            }
            points.Add(highShelfParams);

            // Subscribing to every collected response lets the sum follow changes to any band.
            var summed = new SummedFrequencyResponseCollection("multi.output.eq.sum.response", _eva);
            summed.Subscribe(responses);
            // Added last, so Curves runs low shelf, bells, high shelf, sum. The -15 to 15 bounds
            // are passed to the sum curve only.
            curves.Add(_curveBuilder.CreateSumCurve("Tune/Multi-Out/Sum Curve", "Sum Curve", _brushFactory.CreateSigmaLineBrush(), summed, style, -15.0, 15.0));

            return new Result
            {
                LowShelfParams = lowShelfParams,
                HighShelfParams = highShelfParams,
                BellEndParamsViewModels = bells,
                Points = points,
                Curves = curves,
                ChartStyle = style
            };
        }

        /// <summary>
        /// The setters are internal, so only this assembly fills in a Result.
        /// </summary>
        public sealed class Result
        {
            public MultiValueOutputLowShelfCurveParamViewModel LowShelfParams { get; internal set; }
            public MultiValueOutputHighShelfCurveParamViewModel HighShelfParams { get; internal set; }
            /// <summary>
            /// Keyed by bell index, which is the same key used to match bell defaults.
            /// </summary>
            public Dictionary<int, MultiValueOutputBellResponseCurveParamViewModel> BellEndParamsViewModels { get; internal set; }
            /// <summary>
            /// Mixes label view models and parameter view models, so items are typed object.
            /// </summary>
            public List<object> Points { get; internal set; }
            public List<ResponseCurveBase> Curves { get; internal set; }
            public ChartStyleInfo ChartStyle { get; internal set; }
        }
    }
}
