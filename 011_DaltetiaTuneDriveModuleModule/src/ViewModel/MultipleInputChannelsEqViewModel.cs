/*
 * Shows a combined equaliser editor for several selected input channels at once. When a
 * multi-channel selection event arrives, the first call builds the chart curves and parameter
 * entries from the first channel's DSP model: the high pass, the low shelves, the bells, the FIR
 * high shelf, and a sum curve over all their responses. Each later call reuses those objects.
 * Every Load then feeds each parameter view model the matching values from all selected channels.
 * Other selection events only clear those values; Points and Curves are kept for the next
 * multi-selection.
 */
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Security;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Charting.Providers;
using Daltetia.TuneDriveModule.Module.Providers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Shared MEF part, so every importer gets the same instance, and the built curves persist
    /// across selections.
    /// </summary>
    [Export(typeof(MultipleInputChannelsEqViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MultipleInputChannelsEqViewModel : BindableBase
    {
        #region Fields

        /// <summary>
        /// Registered in the constructor so that Load can later call ViewBusy and ViewReady for
        /// this instance.
        /// </summary>
        private readonly CrossViewModelReadyBusyObserver _busyIndicator;
        private readonly IEventAggregator _eva;
        /// <summary>
        /// Holds the input channels that were last loaded. Load runs only when CompareExchange
        /// reports true for an incoming set.
        /// </summary>
        private readonly CurrentSelection<IInputChannel> _currentSelection;

        private readonly ResponseCurveBuilder _curveBuilder;

        private MultiValueInputHighPassFilterParamViewModel _highPassFilter;
        /// <summary>
        /// Keyed by each bell's Index, not by position. Load looks entries up by the keys
        /// 0..Count-1, so it relies on the bell indices being contiguous from zero.
        /// </summary>
        private Dictionary<int, MultiValueInputBellResponseCurveParamViewModel> _bellEndParamsViewModels;
        private readonly SharedCurveGraphingConfiguration _graphingConfig;

        /// <summary>
        /// Factories are opened per curve inside a using block, so each export context is released
        /// once its curve view model is created.
        /// </summary>
        private readonly ExportFactory<IShelfCurveViewModelFactory> _shelfCurveFactory;
        private readonly ExportFactory<IBellCurveViewModelFactory> _bellCurveFactory;
        private readonly IDefaultDeviceValuesProvider _defaultDeviceValues;
        private readonly ExportFactory<IIsConcealedProvider> _isConcealedExportFactory;
        private readonly IQuantisedSequenceProvider _quantizedSeqProvider;
        private readonly ExportFactory<IInputHighPassCurveViewModelFactory> _highPassCurveFactory;

        private readonly SupportedFilterViewModelFactory _filtersVmFactory;
        /// <summary>
        /// Position i here corresponds to the low-shelf parameters with Index i in each channel
        /// when Load initialises them.
        /// </summary>
        private List<MultiValueInputLowShelfCurveParamViewModel> _lowShelfsParams;
        private MultiValueInputFirHighShelfResponseCurveParamViewModel _highShelfFirParams;
        private bool _isShowPoints = true;
        private bool _isRelativeMode = false;
        private readonly IInputEqCurvesBrushFactory _brushFactory;
        #endregion

        /// <summary>
        ///     Constructor.
        /// </summary>
        [ImportingConstructor]
        public MultipleInputChannelsEqViewModel(IEventAggregator eventAggregator, CrossViewModelReadyBusyObserver busyIndicator, SharedCurveGraphingConfiguration graphingConfig, ExportFactory<IShelfCurveViewModelFactory> shelfCurveFactory, ExportFactory<IBellCurveViewModelFactory> bellCurveFactory, IDefaultDeviceValuesProvider defaultDeviceValues, ExportFactory<IIsConcealedProvider> isConcealedExportFactory, IQuantisedSequenceProvider quantizedSeqProvider, ExportFactory<IInputHighPassCurveViewModelFactory> highPassCurveFactory, SupportedFilterViewModelFactory filtersVmFactory, ResponseCurveBuilder curveBuilder, IInputEqCurvesBrushFactory brushFactory)
        {
            _busyIndicator = busyIndicator;
            // Registration must come before Load, which reports busy and ready state against this
            // instance.
            busyIndicator.Register(this);

            _eva = eventAggregator;
            Points = new List<object>();
            Curves = new ObservableCollection<ResponseCurveBase>();
            _brushFactory = brushFactory;

            _currentSelection = new CurrentSelection<IInputChannel>();

            _curveBuilder = curveBuilder;

            // The handler is async, so a new selection event can arrive while an earlier Load is
            // still awaiting.
            _eva.GetEvent<MultiInputChannelsSelectedEvent>().Subscribe(async e =>
            {
                // Only channel items (Item1) are compared; the deadband observers in each tuple
                // are ignored for change detection.
                if (_currentSelection.CompareExchange(e.Select(i => i.Item1))) await Load(e);
            });

            // Any other kind of selection clears the multi-value parameters but keeps the built
            // curves.
            _eva.GetEvent<NoDriveModuleSelectionEvent>().Subscribe(() => ClearSelection());
            _eva.GetEvent<OutputChannelSelectedEvent>().Subscribe(_ => ClearSelection());
            _eva.GetEvent<InputChannelSelectedEvent>().Subscribe(_ => ClearSelection());

            _graphingConfig = graphingConfig;
            _shelfCurveFactory = shelfCurveFactory;
            _bellCurveFactory = bellCurveFactory;
            _defaultDeviceValues = defaultDeviceValues;
            _isConcealedExportFactory = isConcealedExportFactory;
            _quantizedSeqProvider = quantizedSeqProvider;
            _highPassCurveFactory = highPassCurveFactory;
            _filtersVmFactory = filtersVmFactory;

            // Taken once at construction from the shared configuration; the same style is also
            // passed to every curve built later.
            ChartStyle = _graphingConfig.EqChartStyle;

        }

        #region Properties
        /// <summary>
        /// A plain list, not observable: after building, Load raises PropertyChanged for "Points"
        /// by name. Entries are label view models interleaved with parameter view models, in build
        /// order: high pass, shelf label, low shelves, bell label, bells, FIR label, FIR high
        /// shelf.
        /// </summary>
        public List<object> Points { get; }
        public ChartStyleInfo ChartStyle { get; set; }

        public ObservableCollection<ResponseCurveBase> Curves { get; set; }
        public bool IsShowPoints
        {
            get => _isShowPoints;
            set => SetProperty(ref _isShowPoints, value);
        }

        public bool IsRelativeMode
        {
            get => _isRelativeMode;
            // The channels on the canvas follow: in relative mode a gain change moves every selected gain.
            set { if (SetProperty(ref _isRelativeMode, value)) _eva.GetEvent<RelativeModeEnabled>().Publish(value); }
        }

        #endregion

        /// <summary>
        /// Creates one bell curve and one parameter view model per bell, ordered by Index, and
        /// appends each curve's response to sumFreqResponses for the sum curve.
        /// </summary>
        private void BuildBellEnds(IInputDspModel sourceDataDsp, List<FrequencyResponseCollection> sumFreqResponses)
        {
            Points.Add(new BellLabelViewModel());

            // Device defaults provide each bell's default frequency, gain and width, matched by
            // Index below.
            var defaults = _defaultDeviceValues.FetchDefault();
            var bellFreqs = defaults.GetGarsanixTypeCollection<BellFrequencyInput>();
            var bellGains = defaults.GetGarsanixTypeCollection<BellGainInput>();
            var bellWidths = defaults.GetGarsanixTypeCollection<BellWidthInput>();

            // Only the channel passed in (the first selected one) determines how many bells exist
            // and their value ranges.
            var bellEnds = sourceDataDsp.EqCurveParameters.OfType<BellEqParameters>().OrderBy(i => i.Index).ToList();

            var bellFilterCofficientsCalculator = new BellFilterCofficientsCalculator(new BiquadConformalMapFactory());

            // Recreated on each build; the build happens only when Points is empty.
            _bellEndParamsViewModels = new Dictionary<int, MultiValueInputBellResponseCurveParamViewModel>();
            foreach (var model in bellEnds)
            {
                var modelGroupPicker = new EntityPickerProvider(model.Values);

                var freq = modelGroupPicker.FetchOne<BellFrequencyInput>();
                var gain = modelGroupPicker.FetchOne<BellGainInput>();
                var width = modelGroupPicker.FetchOne<BellWidthInput>();

                string curveTitle = $"Multi-Value Bell {model.Index + 1}";
                var colors = _brushFactory.CreateBellBrushes(model.Index);
                // The curve is created with zero initial gain, frequency and width; real values
                // arrive when Load calls Init on the parameter view model.
                using (var lifetime = _bellCurveFactory.CreateExport())
                {
                    // Each curve gets a clone of the shared response range rather than the
                    // configuration's own instance.
                    var curveVm = lifetime.Value.Create(curveTitle, (model.Index + 1).ToString(), (ResponseFreqRangeCollection)_graphingConfig.EqResponseRange.Clone(),
                        colors, _graphingConfig.EqChartStyle, gain.QuantisedValues,
                        freq.QuantisedValues, width.QuantisedValues, 0, 0, 0, false);

                    curveVm.IsVisible = true;

                    // First throws InvalidOperationException if the device defaults lack a bell
                    // with this Index.
                    var bellDefaultFreq = bellFreqs.First(i => i.Index == model.Index);
                    var bellDefaultGain = bellGains.First(i => i.Index == model.Index);
                    var bellDefaultWidth = bellWidths.First(i => i.Index == model.Index);

                    var curveParamVm = new MultiValueInputBellResponseCurveParamViewModel(model.Index, curveVm,
                        bellDefaultFreq, bellDefaultGain,
                        bellDefaultWidth, _isConcealedExportFactory)
                    {
                        CurveColor = colors.RestingStroke,
                        CurveColorHighOpacity = colors.InputFocusStroke,
                        Title = $"{model.Index + 1}",
                    };

                    curveParamVm.Index = model.Index;
                    curveParamVm.IsFlat = false;

                    // Collecting the response here is what later lets the sum curve include this
                    // bell.
                    sumFreqResponses.Add(curveVm.FrequencyResponse);

                    _bellEndParamsViewModels.Add(model.Index,curveParamVm);
                    Points.Add(curveParamVm);

                    Curves.Add(curveVm);
                }
            }
        }

        /// <summary>
        /// Builds one low-shelf curve per LowShelfEqParameters entry, in list order, and adds each
        /// response to sumFreqResponses.
        /// </summary>
        private void BuildLowShelfs(IInputDspModel sourceDataDsp, List<FrequencyResponseCollection> sumFreqResponses)
        {
            Points.Add(new ShelfLabelViewModel());

            var lowShelfParams = sourceDataDsp.EqCurveParameters.OfType<LowShelfEqParameters>().ToList();
            
            // The first low shelf supplies the quantised frequency, gain and slope ranges for
            // every shelf; First throws if the model has none.
            var defaultLowShelfParams = sourceDataDsp.EqCurveParameters.OfType<LowShelfEqParameters>().First();

            var modelGroupPicker = new EntityPickerProvider(defaultLowShelfParams.Values);

            var freqDefault = modelGroupPicker.FetchOne<EqLowShelfFrequencyInput>();
            var gainDefault = modelGroupPicker.FetchOne<EqLowShelfGainInput>();
            var slopeDefault = modelGroupPicker.FetchOne<EqLowShelfSlopeInput>();

            _lowShelfsParams = new List<MultiValueInputLowShelfCurveParamViewModel>();
            var defaults = _defaultDeviceValues.FetchDefault();

            // Single throws if a shelf does not contain exactly one frequency, gain or slope
            // input.
            for (var i = 0; i < lowShelfParams.Count;i++)
            {
                var colors = _brushFactory.CreateLowShelfsBrushes(i);

                var freq = lowShelfParams[i].Values.OfType<EqLowShelfFrequencyInput>().Single();
                var gain = lowShelfParams[i].Values.OfType<EqLowShelfGainInput>().Single();
                var slope = lowShelfParams[i].Values.OfType<EqLowShelfSlopeInput>().Single();

                // Defaults are looked up by each input's MethodNumber and ObjectNumber, so every
                // shelf gets its own default values.
                var freqDef = defaults.GetSpecific<EqLowShelfFrequencyInput>(freq.MethodNumber, freq.ObjectNumber);
                var gainDef = defaults.GetSpecific<EqLowShelfGainInput>(gain.MethodNumber, gain.ObjectNumber);
                var slopeDef = defaults.GetSpecific<EqLowShelfSlopeInput>(slope.MethodNumber, slope.ObjectNumber);

                using (var lifetime = _shelfCurveFactory.CreateExport())
                {
                    // The default values, not the channel's current values, set the curve's
                    // initial shape.
                    var curveVm = lifetime.Value.CreateLowShelfCurve($"Tune/In/Low Shelf{i}",
                        $"Multi-value Low Shelf {i}", colors, _graphingConfig.EqChartStyle, (ResponseFreqRangeCollection)_graphingConfig.EqResponseRange.Clone(), gainDefault.QuantisedValues,
                        freqDefault.QuantisedValues, slopeDefault.QuantisedValues, freqDef.Value, gainDef.Value, slopeDef.Value, true);

                    var curveParamVm = new MultiValueInputLowShelfCurveParamViewModel(i, curveVm, freqDef,
                        gainDef, slopeDef, _isConcealedExportFactory)
                    {
                        CurveColor = colors.RestingStroke,
                        CurveColorHighOpacity = colors.InputFocusStroke
                    };

                    sumFreqResponses.Add(curveVm.FrequencyResponse);

                    _lowShelfsParams.Add(curveParamVm);

                    Curves.Add(curveVm);
                    Points.Add(curveParamVm);
                }
            }
        }
        /// <summary>
        /// Builds the single high-pass curve from the channel's only InputHighPassEqParameters;
        /// Single throws if there is none or more than one.
        /// </summary>
        private void BuildHighPass(IInputDspModel channel, List<FrequencyResponseCollection> sumFreqResponses)
        {
            var modelGroupPicker = new EntityPickerProvider(channel.EqCurveParameters.OfType<InputHighPassEqParameters>().Single().Values);

            var freq = modelGroupPicker.FetchOne<HpfFrequency>();
            var shape = modelGroupPicker.FetchOne<HpfShape>();

            var colors = _brushFactory.CreateHighPassBrushes();

            using (var lifetime = _highPassCurveFactory.CreateExport())
            {
                // Unlike the bells, this curve starts from the channel's current frequency, filter
                // list and shape values.
                var curveVm = lifetime.Value.Create("multi-input-hp",
                    "HP", _graphingConfig.EqChartStyle, (ResponseFreqRangeCollection)_graphingConfig.EqResponseRange.Clone(),
                    -15.0, freq.QuantisedValues, freq.Value, channel.HighPassFilters,
                    shape.Value);

                curveVm.IsVisible = true;

                var defaults = _defaultDeviceValues.FetchDefault();

                // Only the first HpfFrequency default is used.
                var hpFreq = defaults.GetFirst<HpfFrequency>();

                // The concealment export is created here and passed into the view model, not
                // disposed by this method.
                _highPassFilter = new MultiValueInputHighPassFilterParamViewModel(curveVm, _isConcealedExportFactory.CreateExport(),
                    hpFreq
                )
                {
                    CurveColor = colors.RestingStroke,
                    CurveColorHighOpacity = colors.InputFocusStroke
                };

                sumFreqResponses.Add(curveVm.FrequencyResponse);

                Points.Add(_highPassFilter);
                Curves.Add(curveVm);
            }
        }

        /// <summary>
        /// Builds the single FIR high-shelf curve and its parameter view model, and adds its
        /// response to sumFreqResponses.
        /// </summary>
        private void BuildHighShelfFir(IInputDspModel sourceDataDsp, List<FrequencyResponseCollection> sumFreqResponses)
        {
            Points.Add(new InputFirHighShelfLabelViewModel());

            var shelfs = sourceDataDsp.EqCurveParameters.OfType<FirHighShelfEqParameters>().Single();

            var modelGroupPicker = new EntityPickerProvider(shelfs.Values);

            var freq = modelGroupPicker.FetchOne<EqHighShelfFirFrequencyInput>();
            var gain = modelGroupPicker.FetchOne<EqHighShelfFirGainInput>();
            var enable = modelGroupPicker.FetchOne<EqHighShelfFirEnableInput>();

            // The slope quantisation is fetched from the provider for the low-shelf slope input
            // type and passed to the FIR curve.
            var quantisedSlopeSequence = _quantizedSeqProvider.Fetch(typeof(EqLowShelfSlopeInput));


            var colors = _brushFactory.CreateFirHighShelfBrushes();

            var name = "High";

            using (var lifetime = _shelfCurveFactory.CreateExport())
            {
                // The initial frequency, gain and enable state come from the first channel's
                // current values.
                var curveVm = lifetime.Value.CreateInputFirHighShelfCurve("Tune/FIR/High.Shelf",
                    name, colors, _graphingConfig.EqChartStyle,
                    (ResponseFreqRangeCollection)_graphingConfig.EqResponseRange.Clone(),
                    gain.QuantisedValues, freq.QuantisedValues,
                    quantisedSlopeSequence, freq.Value,
                    gain.Value, enable.Value);


                // Defaults are the first entry of each FIR high-shelf collection; First throws if
                // any collection is empty.
                var defaults = _defaultDeviceValues.FetchDefault();
                var freqDefaults = defaults.GetGarsanixTypeCollection<EqHighShelfFirFrequencyInput>().First();
                var gainDefaults = defaults.GetGarsanixTypeCollection<EqHighShelfFirGainInput>().First();
                var enableDefaults = defaults.GetGarsanixTypeCollection<EqHighShelfFirEnableInput>().First();

                _highShelfFirParams = new MultiValueInputFirHighShelfResponseCurveParamViewModel(
                    curveVm, freqDefaults, gainDefaults,
                    enableDefaults, _isConcealedExportFactory)
                {
                    CurveColor = colors.RestingStroke,
                    CurveColorHighOpacity = colors.InputFocusStroke
                };

                sumFreqResponses.Add(curveVm.FrequencyResponse);

                Curves.Add(curveVm);
                Points.Add(_highShelfFirParams);
            }
        }

        /// <summary>
        /// Requires a non-empty selection, because selection.First() drives the one-time build. All
        /// channels are assumed to share the first channel's filter layout.
        /// </summary>
        private async Task Load(IEnumerable<Tuple<IInputChannel, IRelativeDeadbandObserver<RelativeGainDeadband>>> selection)
        {
            // Marks the view busy for the whole load; the finally block below always marks it
            // ready again.
            _busyIndicator.ViewBusy(this);
            try
            {

            // A non-empty Points list means the curves were already built by an earlier Load, so
            // building is skipped.
            if (!Points.Any())
            {
                var sumFreqResponses = new List<FrequencyResponseCollection>();
                // Only the first channel's model determines the structure and ranges of every
                // curve.
                var channel = selection.First();

                BuildHighPass((IInputDspModel)channel.Item1, sumFreqResponses);
                BuildLowShelfs((IInputDspModel)channel.Item1, sumFreqResponses);
                BuildBellEnds((IInputDspModel)channel.Item1, sumFreqResponses);
                BuildHighShelfFir((IInputDspModel)channel.Item1, sumFreqResponses);

                // The sum collection subscribes to every individual response gathered by the Build
                // methods, in their call order.
                var eqSummedFreqResponses = new SummedFrequencyResponseCollection("output.eq.sum.response", _eva);

                eqSummedFreqResponses.Subscribe(sumFreqResponses);

                // The sum curve is added last to Curves and is drawn on a fixed range of -15 to
                // 15.
                var eqSumCurve = _curveBuilder.CreateSumCurve("Tune/Multi-In/Sum Curve",
                    "Sum Curve", _brushFactory.CreateSigmaLineBrush(), eqSummedFreqResponses,
                    _graphingConfig.EqChartStyle, -15.0, 15.0);

                Curves.Add(eqSumCurve);

                // Points is not observable, so the view is told explicitly that both lists were
                // filled.
                RaisePropertyChanged("Curves");
                RaisePropertyChanged("Points");
            }

            // Groups bell values by bell index across channels. For example, with 2 channels and 4
            // bells, keys 0 to 3 each end up holding 2 entries in selection order.
            var bells = new Dictionary<int, List<InputBellParamsValues>>();
            // Taken from the built view models, so each channel must have at least this many
            // bells.
            int bellEndCount = _bellEndParamsViewModels.Count;

            for (int i = 0; i < bellEndCount; i++)
            {
                bells.Add(i, new List<InputBellParamsValues>());
            }

            // Runs on every Load, including loads that reuse curves built earlier.
            foreach (var channel in selection)
            {
                var allParams = ((IInputDspModel)channel.Item1).EqCurveParameters.OfType<BellEqParameters>().ToList();

                for (var i = 0; i < bellEndCount; i++)
                {
                    // First throws if a channel has no bell with Index i.
                    var parameters = allParams.First(p => p.Index == i);

                    var picker = new EntityPickerProvider(parameters.Values);

                    var bellEnds = new InputBellParamsValues
                    {
                        FrequencyHide = picker.FetchOne<BellHideFrequency>(),
                        Frequency = picker.FetchOne<BellFrequencyInput>(),

                        GainHide = picker.FetchOne<BellHideGain>(),
                        Gain = picker.FetchOne<BellGainInput>(),

                        WidthHide = picker.FetchOne<BellHideWidth>(),
                        Width = picker.FetchOne<BellWidthInput>()
                    };

                    bells[i].Add(bellEnds);
                }
            }

            foreach (var bellEndParams in bells)
            {
                // Each bell view model receives the key together with the per-channel values for
                // its index.
                _bellEndParamsViewModels[bellEndParams.Key].Init(bellEndParams);
            }


            // A deferred query: it is evaluated again each time it is passed on and enumerated
            // below.
            var dsps = selection.Select(i => (IInputDspModel)i.Item1);
            // Gets the high-pass filters that the factory determines are common to all the
            // selected DSP models.
            var supportedFilters = _filtersVmFactory.GetCommonHighPassFilters(dsps);

            _highPassFilter.Init(dsps, supportedFilters);

            // For each shelf position, collects the matching shelf from every selected channel.
            for (var i = 0; i < _lowShelfsParams.Count(); i++)
            {
                var values = new List<MultiValueInputLowShelfParams>();
                foreach (var channel in selection)
                {
                    var dsp = (IInputDspModel)channel.Item1;
                    // Matches the shelf by Index equal to the list position used when building;
                    // First throws if a channel lacks it.
                    var filter = dsp.EqCurveParameters.OfType<LowShelfEqParameters>().First(j => j.Index == i);

                    var picker = new EntityPickerProvider(filter.Values);

                    var param = new MultiValueInputLowShelfParams
                    {
                        HideFreq = picker.FetchOne<EqLowShelfHideFrequencyInput>(),
                        Freq = picker.FetchOne<EqLowShelfFrequencyInput>(),

                        HideGain = picker.FetchOne<EqLowShelfHideGainInput>(),
                        Gain = picker.FetchOne<EqLowShelfGainInput>(),

                        HideSlope = picker.FetchOne<EqLowShelfHideSlopeInput>(),
                        Slope = picker.FetchOne<EqLowShelfSlopeInput>()
                    };

                    values.Add(param);
                }

                // Values are passed in selection order, one entry per channel.
                _lowShelfsParams[i].Init(values);
            }

            // The FIR high shelf reads its per-channel values from the DSP models directly.
            _highShelfFirParams.Init(dsps);

            }
            finally
            {
                // ViewReady is reached even if any lookup above throws, so the busy state set at
                // the start of Load is always cleared.
                _busyIndicator.ViewReady(this);
            }
        }

        /// <summary>
        /// Triggered by drive-module, output or single-input selection events; does nothing if the
        /// curves were never built.
        /// </summary>
        private void ClearSelection()
        {
            if (!Points.Any()) return;

            // Only parameter view models of this base type are cleared; other entries are left
            // alone by the OfType filter.
            var paramsFilters = Points.OfType<MultiValueResponseCurveParamViewModelBase>().ToList();

            paramsFilters.ForEach(p => p.Clear());

            // Resetting the stored selection makes the next multi-selection event compare against
            // an empty selection.
            _currentSelection.Clear();
        }
    }
}
