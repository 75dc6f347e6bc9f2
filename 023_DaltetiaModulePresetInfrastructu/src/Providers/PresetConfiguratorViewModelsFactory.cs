/*
 * Builds the view-model tree for one module preset: the input channel, every output channel, their
 * EQ and crossover charts, limiter and amp-gain panels, and attachments. Create is the entry
 * point. It looks up the brand from the preset's account id, builds the input channel, then builds
 * each output channel, and only after that assembles the input's crossover view from the finished
 * output channels. Per-call state is held in a SharedLists object that every builder appends to,
 * and its lists end up on the PresetViewModel as read-only views. Almost every dial is built the
 * same way: fetch a quantised value sequence by type, wrap it in a filter policy from a
 * short-lived factory export, then build a dial cursor over that same sequence.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Daltetia.Branding;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Daltetia.ModulePreset.Infrastructure.Properties;
using Daltetia.Session;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Charting.Providers;
using OutputBell = Daltetia.ModulePreset.Infrastructure.ViewModel.OutputBellResponseCurveParamViewModel;
using Prism.Mvvm;
using ChartTypes = Daltetia.Tune.Charting.ChartTypes;

namespace Daltetia.ModulePreset.Infrastructure.Providers
{
    /// <summary>
    /// MEF exports one shared instance per container, so every Create call uses the same fields.
    /// Anything that belongs to a single preset goes into a fresh SharedLists object or into
    /// locals, never into fields.
    /// </summary>
    [Export(typeof(IPresetViewModelsFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PresetConfiguratorViewModelsFactory : IPresetViewModelsFactory
    {
        /// <summary>
        /// Builds the FIR output curves and the summed EQ curves for both input and output
        /// channels.
        /// </summary>
        private readonly ResponseCurveBuilder _curveBuilder;
        /// <summary>
        /// Supplies brushes for input low shelves, input bells, the input high-pass and FIR high
        /// shelf, and the sigma line used by both sum curves.
        /// </summary>
        private readonly IInputEqCurvesBrushFactory _inputCurveBrushFactory;
        /// <summary>
        /// Supplies brushes for output bells, high shelves, FIR curves and the per-channel
        /// crossover colours. High-shelf brushes come from here on the input side as well, through
        /// CreateHighShelf.
        /// </summary>
        private readonly IOutputEqCurvesBrushFactory _outputCurveBrushFactory;
        /// <summary>
        /// Only its Url is used. It seeds an UnknownOemInfo when no known brand matches a preset's
        /// account id.
        /// </summary>
        private readonly IOemInfo _defaultOemInfo;
        /// <summary>
        /// Fetched once at construction. Each Create call searches this sequence by Id for the
        /// preset's account.
        /// </summary>
        private readonly IEnumerable<IOemInfo> _oems;
        /// <summary>
        /// Source of the crossover high-pass, crossover low-pass and input high-pass filter lists.
        /// These feed both the curve filter lists and the selection palettes.
        /// </summary>
        private readonly IPresetConfigRangeProvider _limitsProvider;
        private readonly CommonStringsProvider _stringsProvider;
        /// <summary>
        /// Looked up by a marker type such as OutputGain or HpfFrequency. It returns the stepped
        /// value sequence that both a filter policy and a dial cursor are built from.
        /// </summary>
        private readonly IQuantisedSequenceProvider _quantizedSeqProvider;
        /// <summary>
        /// Each CreateExport yields a fresh provider inside a using block. The provider is disposed
        /// when its builder finishes, but the policies it created stay on the view models.
        /// </summary>
        private readonly ExportFactory<ValueFilterPolicyFactoryProvider> _filterPolicyFactory;
        private readonly SharedCurveGraphingConfiguration _graphingConfig;
        /// <summary>
        /// This factory and the three curve factories below are created per use and disposed right
        /// after the curve is built.
        /// </summary>
        private readonly ExportFactory<IInputHighPassCurveViewModelFactory> _highPassCurveFac;
        private readonly ExportFactory<IShelfCurveViewModelFactory> _shelfCurveFactory;
        private readonly ExportFactory<IBellCurveViewModelFactory> _bellCurveFactory;
        private readonly ExportFactory<IXOverCurveViewModelFactory> _xOverCurveFactory;
        private readonly IOemComponentNamesProvider _componentNameProviderFactory;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Exported per call inside the dispatcher. Unlike the other exports, its lifetime context
        /// is handed back to the caller and not disposed here.
        /// </summary>
        private readonly ExportFactory<OutputFirResponseCurveParamViewModel> _outputFirVmFactory;
        /// <summary>
        /// Lazy, so the taps parser is resolved only when the first FIR point with taps is
        /// converted.
        /// </summary>
        private readonly Lazy<IByteArrayToTapsProvider> _tapsConverter;
        /// <summary>
        /// Captured once at composition from the device defaults. It stands in for a missing
        /// amp-gain config in every preset this instance builds.
        /// </summary>
        private readonly double _defaultAmpGainValue;

        /// <summary>
        /// MEF calls this with every dependency resolved. Apart from branding and device defaults,
        /// each argument is only stored.
        /// </summary>
        [ImportingConstructor]
        public PresetConfiguratorViewModelsFactory(IOemBrandingInfoProvider brandingProvider, 
            IDefaultDeviceValuesProvider defaultDeviceValues, IEventAggregator eventAggregator, IOemComponentNamesProvider componentNameProviderFactory, 
            ExportFactory<OutputFirResponseCurveParamViewModel> outputFirVmFactory,
            Lazy<IByteArrayToTapsProvider> tapsConverter, ExportFactory<IXOverCurveViewModelFactory> xOverCurveFactory, ExportFactory<IBellCurveViewModelFactory> bellCurveFactory,
            ExportFactory<IShelfCurveViewModelFactory> shelfCurveFactory, ExportFactory<IInputHighPassCurveViewModelFactory> highPassCurveFac,
            SharedCurveGraphingConfiguration graphingConfig, ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory, IQuantisedSequenceProvider quantizedSeqProvider,
            CommonStringsProvider stringsProvider, IPresetConfigRangeProvider limitsProvider, ResponseCurveBuilder curveBuilder, IInputEqCurvesBrushFactory inputBrushFactory,
            IOutputEqCurvesBrushFactory outputBrushFactory)
        {
            _curveBuilder = curveBuilder;
            _inputCurveBrushFactory = inputBrushFactory;
            _outputCurveBrushFactory = outputBrushFactory;
            // Only the default brand is read here. Its Url is reused for unknown accounts.
            _defaultOemInfo = brandingProvider.DefaultOem;
            _oems = brandingProvider.Fetch();
            // Read eagerly, so the first AmpGain entry in the device defaults must exist when the
            // part is composed, not only when a preset lacks an amp-gain config.
            _defaultAmpGainValue = defaultDeviceValues.FetchDefault().GetFirst<AmpGain>().Value;
            _eventAggregator = eventAggregator;
            _componentNameProviderFactory = componentNameProviderFactory;
            _outputFirVmFactory = outputFirVmFactory;
            _tapsConverter = tapsConverter;
            _xOverCurveFactory = xOverCurveFactory;
            _bellCurveFactory = bellCurveFactory;
            _shelfCurveFactory = shelfCurveFactory;
            _highPassCurveFac = highPassCurveFac;
            _graphingConfig = graphingConfig;
            _filterPolicyFactory = filterPolicyFactory;
            _quantizedSeqProvider = quantizedSeqProvider;
            _stringsProvider = stringsProvider;
            _limitsProvider = limitsProvider;
        }
        
        /// <summary>
        /// Builds the input channel before any output channel. The input crossover is assembled
        /// last, because it reuses the output channels' crossover points and curves. The collected
        /// trackers and channels are published afterwards, and the last pane the user had open is
        /// then restored from the session configuration.
        /// </summary>
        public PresetViewModel Create(IProvisionalDriveModuleLibraryPresetRecoveryProvider presetProvider, 
            IProvisionalAttachmentsRecoveryProvider attachmentsProvider, IPresetLibraryReadOnly presetLibraryReadOnly)
        {
            // Fresh per call, so trackers and channels from one preset never leak into another
            // built by this shared instance.
            var sharedLists = new SharedLists();
            // A preset whose account id matches no known brand gets an UnknownOemInfo. Its
            // generated Id then flows into every view model as the OEM id.
            var oemInfo = _oems.FirstOrDefault(i => i.Id == presetProvider.Preset.Authorisation.AccountId) ??
                          new UnknownOemInfo(_defaultOemInfo.Url);

            // Attachments are built before any channel, so the attachments view model exists even
            // while the channel trees are still being assembled.
            var result = new PresetViewModel(attachmentsProvider)
            {
                OemName = oemInfo.OemName,
                OemId = oemInfo.Id,
                PresetRecoveryProvider = presetProvider,
                Attachments = Configure(attachmentsProvider)
            };

            // Sets result.InputDspChannel. BuildXoverForInput and the pane selection below both
            // rely on it.
            Create(presetProvider.Preset.InputChannel, result, sharedLists, presetLibraryReadOnly);
            // Channels are appended to OutputDspChannels in the order the preset lists them. That
            // order drives the crossover list, and it decides which channel is last when the pane
            // fallback runs.
            presetProvider.Preset.OutputChannels.ToList().ForEach(c =>
                Create(c, result, sharedLists, presetLibraryReadOnly));

            // Must run after every output channel exists, because it reads each channel's XOver
            // chart. Its single-channel and multi-channel branches produce different input chart
            // shapes.
            BuildXoverForInput(result, sharedLists);
            // AsReadOnly wraps the same list instances, so the view model sees exactly what the
            // builders collected, in build order.
            result.SessionStateChangedTrackers = sharedLists.SessionStateChangedTrackers.AsReadOnly();
            result.StateChangedTrackers = sharedLists.StateChangedTrackers.AsReadOnly();
            result.OutputDspChannels = sharedLists.OutputDspChannels.AsReadOnly();

            // This restores the pane the user last had open. If the stored pane is All, nothing
            // is preselected.
            if (CurrentSessionConfiguration.LastSelectedPresetChannel.SelectedPane == Pane.All)
            {
                
            }
            else if (Pane.Input == CurrentSessionConfiguration.LastSelectedPresetChannel.SelectedPane
                     || !result.OutputDspChannels.Any())
            {
                // Reached when the stored pane is Input, or when the preset has no output
                // channels. In either case the input channel is the only sensible selection.
                result.InputDspChannel.IsSelected = true;
            }
            else
            {
                // Matches the stored channel number against the ChannelNo copied from each output
                // config. For example, a stored channel 3 selects the output whose config has
                // ChannelNo 3.
                var latest = result.OutputDspChannels
                    .FirstOrDefault(i => i.ChannelNo == CurrentSessionConfiguration
                        .LastSelectedPresetChannel.SelectedOutputChannel);

                if (latest == null)
                {
                    // The stored channel no longer exists in this preset, so the last output is
                    // chosen. Last cannot throw here, because the branch is reached only when at
                    // least one output exists.
                    result.OutputDspChannels.Last().IsSelected = true;
                }
                else
                {
                    latest.IsSelected = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Orders attachments by Position and maps each one to a view model by its PresetType. Only
        /// text notes have a mapping. The collection view model is then constructed on the
        /// application dispatcher thread.
        /// </summary>
        private AttachmentsViewModel Configure(IProvisionalAttachmentsRecoveryProvider provider)
        {
            var viewModels = new List<AttachmentViewModelBase>();
            // Sorting first means the view-model list keeps stored positions. For example, items
            // at positions 2, 0, 1 come out as 0, 1, 2.
            var providers = provider.Items.OrderBy(i => i.Position).ToList();
            foreach (var item in providers)
            {
                switch (item.PresetType)
                {
                    case PresetAttachmentType.TextNote:
                        // The note view model wraps the recovered attachment item directly, so
                        // edits go to that item.
                        viewModels.Add(new PresetNoteAttachmentViewModel(item));
                        break;
                    default:
                        throw new NotImplementedException();

                }
            }
            
            // Dispatcher.Invoke blocks until the constructor has run on the UI thread, then
            // returns the new instance to this caller.
            return Application.Current.Dispatcher.Invoke(()=> new AttachmentsViewModel(viewModels, provider));
        }

        /// <summary>
        /// Builds the input channel's XOver chart from the output channels. With exactly one
        /// output, the chart holds that output's crossover curve and its high-pass and low-pass
        /// points. With zero or several outputs, it holds one summary point and one curve per
        /// output. In both cases AllXOvers gets one headed entry per output.
        /// </summary>
        private void BuildXoverForInput(PresetViewModel result, SharedLists sharedLists)
        {
            // Exactly one output takes the flat layout. Zero outputs fall through to the else
            // branch, which yields an XOver chart with no curves, no points and an empty AllXOvers
            // list.
            if (sharedLists.OutputDspChannels.Count == 1)
            {
                var channel = sharedLists.OutputDspChannels.First();
                // Same channel as the line above. Index 0 and First address the single entry.
                var curve = sharedLists.OutputDspChannels[0].Charts[ChartTypes.XOver];
                // The output Create always puts one high-pass and one low-pass crossover point in
                // its XOver chart. First picks those exact instances, so the input chart shares
                // them rather than copying them.
                var lp = curve.Points.OfType<LowPassXOverFilterViewModel>().First();
                var hp = curve.Points.OfType<HighPassXOverFilterViewModel>().First();
                // Subscribes the high-pass and low-pass responses to a sum under a fixed key.
                var summedResponse = new SummedFrequencyResponseCollection("ip.xover.eq.sum.response", _eventAggregator);
                summedResponse.Subscribe(new List<FrequencyResponseCollection>
                {
                    hp.FrequencyResponse,
                    lp.FrequencyResponse
                });

                // The frequency sequences and filter lists fetched here mirror the ones the output
                // channel used to build its curve.
                var hpFrequencyItems = _quantizedSeqProvider.Fetch(typeof(HpfFrequency));
                var lpFrequencyItems = _quantizedSeqProvider.Fetch(typeof(LpfFrequency));

                var hpFilters = _limitsProvider.XOverHighPassFilters.Select(i => new HpFilter
                {
                    DeviceValue = i.DeviceValue,
                    Group = i.Group,
                    Name = i.Name
                }).ToList<ISupportedFilter>();

                var lpFilters = _limitsProvider.XOverLowPassFilters.Select(i => new LpFilter
                {
                    DeviceValue = i.DeviceValue,
                    Group = i.Group,
                    Name = i.Name
                }).ToList<ISupportedFilter>();
                // The output channel's own crossover curve object. It is made visible and placed
                // into the new input chart as well.
                var xoverCurve = channel.Charts[ChartTypes.XOver].Curves.First();
                xoverCurve.IsVisible = true;
                // Points list the high-pass before the low-pass, matching the order of Passes in
                // the headed view model below.
                var xOverChart = new Chart
                {
                    ChartType = ChartTypes.XOver,
                    ChartStyle = _graphingConfig.XoverChartStyle,
                    Curves = new ObservableCollection<ResponseCurveBase>(new []{xoverCurve}),
                    Points = new ObservableCollection<BindableBase>(new BindableBase[]{hp, lp})
                };

                // Assigned inside the dispatcher callback. The value is set before the next line
                // reads it, because Invoke is synchronous.
                HeadedXOverPassesViewModel headerXoverPass = null;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The low-pass curve's high-opacity colour is used as the header colour for
                    // the whole pair.
                    headerXoverPass = new HeadedXOverPassesViewModel()
                    {
                        CurveColor = lp.CurveColorHighOpacity,
                        Channel = channel,
                        Passes = new ResponseCurveParamViewModelBase[] { hp, lp }
                    };
                });
                // Dictionary.Add throws if the input channel already has an XOver chart. This
                // holds because the input Create adds only an Eq chart.
                result.InputDspChannel.Charts.Add(ChartTypes.XOver, xOverChart);
                result.InputDspChannel.AllXOvers = new List<HeadedXOverPassesViewModel>
                {
                    headerXoverPass
                };
            }
            else
            {
                // One shared chart for all outputs. Each iteration adds one summary point and one
                // curve.
                Chart inputChart = new Chart
                {
                    ChartType = ChartTypes.XOver,
                    ChartStyle = _graphingConfig.XoverChartStyle,
                    Curves = new ObservableCollection<ResponseCurveBase>(),
                    Points = new ObservableCollection<BindableBase>()
                };

                var headeredXOversList = new List<HeadedXOverPassesViewModel>();
                foreach (var dsp in sharedLists.OutputDspChannels)
                {
                    // Groups one output channel's high-pass and low-pass points under a single
                    // summary point on the input chart.
                    var inputXOverSummary = new InputXOverSummaryViewModel(dsp)
                    {
                        Passes = new List<BindableBase>()
                    };

                    // The same point instances that the output channel's own XOver chart holds.
                    var curve = dsp.Charts[ChartTypes.XOver];
                    var lp = curve.Points.OfType<LowPassXOverFilterViewModel>().First();
                    var hp = curve.Points.OfType<HighPassXOverFilterViewModel>().First();
                    inputXOverSummary.Passes.Add(hp);
                    inputXOverSummary.Passes.Add(lp);
                    inputChart.Points.Add(inputXOverSummary);

                    // The key carries the channel number, so each output gets its own sum. For
                    // example, ChannelNo 2 gives "ip.xover.eq.sum.response.chan2".
                    var summedResponse = new SummedFrequencyResponseCollection(
                        $"ip.xover.eq.sum.response.chan{dsp.ChannelNo}", _eventAggregator);
                    summedResponse.Subscribe(new List<FrequencyResponseCollection>
                    {
                        hp.FrequencyResponse,
                        lp.FrequencyResponse
                    });

                    var hpFrequencyItems = _quantizedSeqProvider.Fetch(typeof(HpfFrequency));
                    var lpFrequencyItems = _quantizedSeqProvider.Fetch(typeof(LpfFrequency));

                    var hpFilters = _limitsProvider.XOverHighPassFilters.Select(i => new HpFilter
                    {
                        DeviceValue = i.DeviceValue,
                        Group = i.Group,
                        Name = i.Name
                    }).ToList<ISupportedFilter>();

                    var lpFilters = _limitsProvider.XOverLowPassFilters.Select(i => new LpFilter
                    {
                        DeviceValue = i.DeviceValue,
                        Group = i.Group,
                        Name = i.Name
                    }).ToList<ISupportedFilter>();

                    // Reuses the output's crossover curve, so the input chart draws the same
                    // objects that the output chart draws.
                    var xoverCurve = dsp.Charts[ChartTypes.XOver].Curves.First();
                    xoverCurve.IsVisible = true;
                    inputChart.Curves.Add(xoverCurve);
                    // Runs synchronously on the UI thread. Entries are therefore added in the same
                    // order as OutputDspChannels.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var headerXoverPass = new HeadedXOverPassesViewModel
                        {
                            CurveColor = lp.CurveColorHighOpacity,
                            Channel = dsp,
                            Passes = new ResponseCurveParamViewModelBase[] { hp, lp }
                        };
                        headeredXOversList.Add(headerXoverPass);
                        
                    });
                }
                // Added after the loop has filled the chart's curves and points.
                result.InputDspChannel.Charts.Add(ChartTypes.XOver, inputChart);
                result.InputDspChannel.AllXOvers = headeredXOversList;
            }
        }

        /// <summary>
        /// Builds one output channel view model from its config. This covers the gain, delay, OEM
        /// gain and OEM delay dials; the EQ chart of low shelves, bells, high shelves, FIR points
        /// and their sum curve; and the XOver chart with both crossover passes, the three limiters
        /// and amp gain. Every persistable piece is registered in sharedLists, and the channel is
        /// appended to OutputDspChannels.
        /// </summary>
        private void Create(OutputDspConfig config, PresetViewModel result, SharedLists sharedLists, IPresetLibraryReadOnly presetLibraryReadOnly)
        {
            // One filter-policy provider serves all four channel-level dials. It is disposed when
            // the channel is complete.
            using (var gainFilterPolicyProvider = _filterPolicyFactory.CreateExport())
            {
                // Each dial fetches its own quantised sequence. The same sequence goes to the
                // filter policy and to the matching cursor further down, so both work on the same
                // steps.
                var gainItems = _quantizedSeqProvider.Fetch(typeof(OutputGain));
                var gainFilter = gainFilterPolicyProvider.Value.Create(gainItems);
                var delayTimeItems = _quantizedSeqProvider.Fetch(typeof(OutputDelayTime));
                var delayTimeFilter = gainFilterPolicyProvider.Value.Create(delayTimeItems);
                var oemGainItems =  _quantizedSeqProvider.Fetch(typeof(OutputOemGain));
                var oemGainFilter = gainFilterPolicyProvider.Value.Create(oemGainItems);
                var oemDelayItems =  _quantizedSeqProvider.Fetch(typeof(OutputOemDelay));
                var oemDelayTimeValueFilter = gainFilterPolicyProvider.Value.Create(oemDelayItems);

                // This dictionary becomes dsp.Charts. The Eq chart is added first and the XOver
                // chart second.
                var charts = new Dictionary<ChartTypes, Chart>();
                                
                var componentNameProviders = _componentNameProviderFactory.Fetch();
                // Component names come from the provider matching this brand. Otherwise the
                // "evtalin" provider is used. If neither exists, the list is empty and
                // SelectedComponentNameInfo becomes null.
                var componentNameProvider = componentNameProviders.FirstOrDefault(i => i.Id == result.OemId)
                                            ?? componentNameProviders.FirstOrDefault(i => i.Id == "evtalin");
                // A missing provider yields an empty list, not null, so ComponentNames is always a
                // usable list.
                var componentNameProviderList = ((componentNameProvider?.ComponentNames ) ?? Enumerable.Empty<IComponentNameInfo>()).ToList();

                // Values are copied from the config into the view model, and the config itself is
                // kept as Subject. Delay text is built from the number plus "ms". For example, a
                // Delay of 3 gives "3ms".
                var dsp = new OutputDspViewModel(result.OemId)
                {
                    Subject = config,
                    GainFilter = gainFilter,
                    DelayTimeFilter = delayTimeFilter,
                    OemGainFilter = oemGainFilter,
                    OemDelayTimeFilter = oemDelayTimeValueFilter,
                    Gain = config.Gain,
                    OemGain = config.OemGain,
                    IsGainHidden = config.IsGainHidden,
                    DelayTime = config.Delay,
                    DisplayDelayTime = $"{config.Delay}ms",
                    OemDelayTime = config.OemDelay,
                    OemDisplayDelayTime = $"{config.OemDelay}ms",
                    IsDelayTimeHidden = config.IsDelayHidden,
                    IsMuted = config.IsMuted,
                    Polarity = config.Polarity,
                    IsPolarityHidden = config.IsPolarityHidden,
                    ChannelNo = config.ChannelNo,
                    IsBridged = config.IsBridged,
                    IsBridgedHidden = config.IsBridgedHidden,
                    SelectedComponentNameInfo = componentNameProviderList.FirstOrDefault(i=> i.Index == config.ComponentNameIndex),
                    Charts = charts,
                    IsReadOnly = presetLibraryReadOnly?.IsReadOnly ?? false,
                    ComponentNames = componentNameProviderList
                };
                
                // The cursor reads and writes dsp.Gain through these lambdas, so moving the dial
                // changes the view model property directly.
                var gainCursor = new DoubleDialCursorProvider(gainItems, () => dsp.Gain, v => dsp.Gain = v);
                // Situate is called before the cursor is handed to the view model. Every dial in
                // this file follows this order.
                gainCursor.Situate();
                dsp.GainDialCursor = gainCursor;

                // This setter only refreshes the "ms" text when the new value differs from the
                // current delay.
                var delayTimeCursor = new DoubleDialCursorProvider(delayTimeItems, () => dsp.DelayTime, v =>
                {
                    if (dsp.DelayTime != v)
                    {
                        dsp.DisplayDelayTime = $"{v}ms";
                    }
                });
                delayTimeCursor.Situate();
                dsp.DelayTimeDialCursor = delayTimeCursor;

                var oemGainCursor = new DoubleDialCursorProvider(oemGainItems, () => dsp.OemGain, v => dsp.OemGain = v);
                oemGainCursor.Situate();
                dsp.OemGainDialCursor = oemGainCursor;

                var oemDelayTimeCursor = new DoubleDialCursorProvider(oemDelayItems, () => dsp.OemDelayTime, v =>
                {
                    if (dsp.OemDelayTime != v)
                    {
                        dsp.OemDisplayDelayTime = $"{v}ms";
                    }
                });
                oemDelayTimeCursor.Situate();
                dsp.OemDelayTimeDialCursor = oemDelayTimeCursor;

                // The channel registers for both persistable-state and session-state tracking. Its
                // EQ and crossover points register only for persistable state.
                sharedLists.StateChangedTrackers.Add(dsp);
                sharedLists.SessionStateChangedTrackers.Add(dsp);
                sharedLists.OutputDspChannels.Add(dsp);
                // Each bell's name combines its index with the preset serial number and id. For
                // example, Index 0 gives "bell 0 / Out / Preset / …", while its title shows "1".
                var bells = config.Eq.BellEqPoints.Select(i => CreateOutputBell(i,
                    $"bell {i.Index} / Out / Preset / {result.PresetRecoveryProvider.Preset.SerialNo} / {result.PresetRecoveryProvider.Preset.Id}",
                    typeof(BellGainOutput), typeof(BellFrequencyOutput), typeof(BellWidthOutput), result.OemId)).ToList();
                sharedLists.StateChangedTrackers.AddRange(bells);

                // Each FIR point becomes an ExportLifetimeContext. The list keeps the contexts,
                // and only their Value is used below.
                var firs = config.Eq.OutputFirPoints
                    .Select(i => {
                            var firName =
                                $"FIR / Preset / {result.PresetRecoveryProvider.Preset.SerialNo} / {result.PresetRecoveryProvider.Preset.Id}";
                        // FIR curves use the EQ response range and FIR brushes from the output
                        // brush factory.
                        var firVm = Create(i, firName,
                        _graphingConfig.EqResponseRange, _outputCurveBrushFactory.CreateFirBrushes(), result.OemId);
                        return firVm;
                    }).ToList();
                // Trackers take the view models inside the export contexts, not the contexts
                // themselves.
                sharedLists.StateChangedTrackers.AddRange(firs.Select(i=> i.Value));

                // Low shelves on the output side use output-specific quantised types but the input
                // brush factory, through CreateLowShelf.
                var lowShelfs = config.Eq.LowShelfs.Select(i => CreateLowShelf(i,
                    $"Low Shelf {i.Id} / Out / Preset / {result.PresetRecoveryProvider.Preset.SerialNo} / {result.PresetRecoveryProvider.Preset.Id}",
                    typeof(EqLowShelfFrequencyOutput), typeof(EqLowShelfGainOutput),
                    typeof(EqLowShelfSlopeOutput), result.OemId)).ToList();

                sharedLists.StateChangedTrackers.AddRange(lowShelfs);

                var highShelfs = config.Eq.HighShelfsPoints.Select(i => CreateHighShelf(i,
                    $"High Shelf {i.Id} / Out / Preset / {result.PresetRecoveryProvider.Preset.SerialNo} / {result.PresetRecoveryProvider.Preset.Id}",
                    typeof(EqHighShelfFrequencyOutput),
                    typeof(EqHighShelfGainOutput), typeof(EqHighShelfSlopeOutput), result.OemId)).ToList();
                sharedLists.StateChangedTrackers.AddRange(highShelfs);

                // Curves and Points are filled separately. Curves hold every response line, while
                // Points hold the parameter view models with label view models placed between
                // groups.
                var outEq = new Chart
                {
                    ChartType = ChartTypes.Eq,
                    ChartStyle = _graphingConfig.EqChartStyle,
                    Curves = new ObservableCollection<ResponseCurveBase>(),
                    Points = new ObservableCollection<BindableBase>()
                };


                // Curve order is low shelves, bells, high shelves, FIRs, and then the sum curve
                // added further down.
                outEq.Curves.AddRange(lowShelfs.Select(i => i.Curve));
                outEq.Curves.AddRange(bells.Select(i => i.Curve));
                outEq.Curves.AddRange(highShelfs.Select(i => i.Curve));
                outEq.Curves.AddRange(firs.Select(i => i.Value.Curve));
                // Point order is shelf labels, low shelves, bell labels, bells, shelf labels
                // again, high shelves, then FIRs. Reordering changes the sequence in Points.
                outEq.Points.Add(new ShelfEqLablesViewModel(result.OemId));
                outEq.Points.AddRange(lowShelfs);
                outEq.Points.Add(new BellCurveEqLabelsViewModel(result.OemId));
                outEq.Points.AddRange(bells);
                outEq.Points.Add(new ShelfEqLablesViewModel(result.OemId));
                outEq.Points.AddRange(highShelfs);
                outEq.Points.AddRange(firs.Select(i => i.Value));


                // The sum covers every EQ curve on this channel: bells, FIRs, low shelves and high
                // shelves.
                var frequencyResponseCollections = bells.Select(i => i.Curve.FrequencyResponse).ToList<FrequencyResponseCollection>();
                frequencyResponseCollections.AddRange(firs.Select(i => i.Value.Curve.FrequencyResponse).ToList());
                frequencyResponseCollections.AddRange(lowShelfs.Select(i => i.Curve.FrequencyResponse));
                frequencyResponseCollections.AddRange((highShelfs.Select(i => i.Curve.FrequencyResponse).ToList()));

                // The same key string is used for every output channel's EQ sum.
                var summedResponse = new SummedFrequencyResponseCollection("preset.out.eq.sum.curve", _eventAggregator);
                summedResponse.Subscribe(frequencyResponseCollections);

                // Same builder and arguments as the input sum curve, differing only in name and
                // summed collection.
                var sumCurve =
                    _curveBuilder.CreateSumCurve(
                        $"SumEQ / Output / Preset / {result.PresetRecoveryProvider.Preset.SerialNo} / {result.PresetRecoveryProvider.Preset.Id}",
                        Resources.SumEqCurveTitle, _inputCurveBrushFactory.CreateSigmaLineBrush(), summedResponse,
                        _graphingConfig.EqChartStyle, -15, 15);

                outEq.Curves.Add(sumCurve);
                dsp.Charts.Add(ChartTypes.Eq, outEq);
                // Cloned so this channel's crossover curve gets its own range instance rather than
                // the shared configuration object. One clone is passed to both the high-pass and
                // low-pass sides.
                var responseRange = (ResponseFreqRangeCollection)_graphingConfig.XoverResponseRange.Clone();
                var hpFrequencyItems = _quantizedSeqProvider.Fetch(typeof(HpfFrequency));
                var lpFrequencyItems = _quantizedSeqProvider.Fetch(typeof(LpfFrequency));

                var hpFilters = _limitsProvider.XOverHighPassFilters.Select(i => new HpFilter
                {
                    DeviceValue = i.DeviceValue,
                    Group = i.Group,
                    Name = i.Name
                }).ToList<ISupportedFilter>();

                var lpFilters = _limitsProvider.XOverLowPassFilters.Select(i => new LpFilter
                {
                    DeviceValue = i.DeviceValue,
                    Group = i.Group,
                    Name = i.Name
                }).ToList<ISupportedFilter>();

                // Brushes are keyed by channel number, so each output's crossover gets its own
                // colours.
                var xoverColours = _outputCurveBrushFactory.CreateXOverBrushes(config.ChannelNo);

                using (var viewModelFac = _xOverCurveFactory.CreateExport())
                {
                    // The curve is built from the config's high-pass and low-pass frequency and
                    // filter shape. The read-only flag is false when no library is given.
                    var xoverCurve = viewModelFac.Value.Create($"Xover / Preset / {result.PresetRecoveryProvider.Preset.SerialNo} / {result.PresetRecoveryProvider.Preset.Id}", $"Xover #{config.ChannelNo}",
                        _graphingConfig.XoverChartStyle, xoverColours, responseRange, hpFrequencyItems, config.XOver.HighPass.Frequency, hpFilters,
                        config.XOver.HighPass.FilterShape, responseRange, lpFrequencyItems, config.XOver.LowPass.Frequency, lpFilters,
                        config.XOver.LowPass.FilterShape, presetLibraryReadOnly?.IsReadOnly ?? false);

                    xoverCurve.IsVisible = true;
                    var xOverChart = new Chart
                    {
                        ChartType = ChartTypes.XOver,
                        ChartStyle = _graphingConfig.XoverChartStyle,
                        Curves = new ObservableCollection<ResponseCurveBase>(new[] { xoverCurve }),
                        Points = new ObservableCollection<BindableBase>()
                    };

                    // The chart is added to dsp.Charts before its points are filled. Because it is
                    // the same object, the points still appear in it.
                    dsp.Charts.Add(ChartTypes.XOver, xOverChart);
                    // The crossover passes are built from the curve's own HighPass and LowPass
                    // sub-curves, so the palette and the curve share one filter choice.
                    xOverChart.Points.Add(Create(config.XOver.HighPass, xoverCurve.HighPass, result.OemId, presetLibraryReadOnly?.IsReadOnly ?? false));
                    xOverChart.Points.Add(Create(config.XOver.LowPass, xoverCurve.LowPass, result.OemId, presetLibraryReadOnly?.IsReadOnly ?? false));
                    xOverChart.Points.Add(Create(config.XOver.VxLimiter, result.OemId, presetLibraryReadOnly?.IsReadOnly ?? false));
                    xOverChart.Points.Add(Create(config.XOver.TMaxLimiter, result.OemId, presetLibraryReadOnly?.IsReadOnly ?? false));
                    xOverChart.Points.Add(Create(config.XOver.XMaxLimiter, result.OemId, presetLibraryReadOnly?.IsReadOnly ?? false));
                    xOverChart.Points.Add(Create(config.XOver.AscAmpGain, result.OemId, presetLibraryReadOnly?.IsReadOnly ?? false));

                    // Only those points that implement the persistable-state interface are
                    // tracked. This may be any of the six just added.
                    sharedLists.StateChangedTrackers.AddRange(xOverChart.Points.OfType<INotifyPersistableStateChanged>());

                    // Runs after both charts are in dsp.Charts, so Eq and XOver curves are both
                    // flagged for a read-only library.
                    SetReadonlyCurveNonDraggable(presetLibraryReadOnly, dsp.Charts.Values);

                    // Each output channel opens on its EQ chart.
                    dsp.SelectedChart = outEq;
                }
            }
        }
        
        /// <summary>
        /// Sets IsReadOnly on every curve of the given charts, but only when a library is present
        /// and reports read-only. A null library leaves the curves untouched.
        /// </summary>
        private static void SetReadonlyCurveNonDraggable(IPresetLibraryReadOnly presetLibraryReadOnly, IEnumerable<Chart> charts)
        {
            if (presetLibraryReadOnly?.IsReadOnly == true)
            {
                charts.SelectMany(c => c.Curves).OfType<ResponseCurveBase>().ToList()
                    .ForEach(c => c.IsReadOnly = true);
            }
        }

        /// <summary>
        /// Builds the crossover low-pass point view model. The palette is built from the limit
        /// provider's low-pass list, and the entry matching the config's shape is selected in both
        /// the palette and the curve. First throws InvalidOperationException if either list lacks
        /// that shape.
        /// </summary>
        private LowPassXOverFilterViewModel Create(XOverPassConfig config, XOverLowPassFilterCurveViewModel curveVm, string oemId, bool readOnly)
        {
            var palette = new FilterSelectionPaletteViewModel();
            Initialize(palette, _limitsProvider.XOverLowPassFilters);
            var filterVm = palette.AllFilters.First(i => i.ShapeId == config.FilterShape);
            palette.Filter = filterVm;
            // The curve's own supported list is searched by DeviceValue. This matches the ShapeId
            // used for the palette, because Initialize copies DeviceValue into ShapeId.
            var filterConfig = curveVm.SupportedFilters.First(i => i.DeviceValue == config.FilterShape);
            curveVm.Filter = filterConfig;
            var result = new LowPassXOverFilterViewModel(config, curveVm, palette, oemId, readOnly)
            {
                CurveColor = curveVm.CurveColor,
                CurveColorHighOpacity = curveVm.CurveColorHighOpacity,
            };

            return result;
        }
        
        /// <summary>
        /// High-pass counterpart of the low-pass builder. It selects the curve's filter through
        /// SetFilterById instead of searching the curve's list.
        /// </summary>
        private HighPassXOverFilterViewModel Create(XOverPassConfig config, XOverHighPassFilterCurveViewModel curveVm,
            string oemId, bool readOnly)
        {
            var palette = new FilterSelectionPaletteViewModel();
            Initialize(palette, _limitsProvider.XOverHighPassFilters);
            // First throws if the config's filter shape is absent from the crossover high-pass
            // limits.
            var filterVm = palette.AllFilters.First(i => i.ShapeId == config.FilterShape);
            palette.Filter = filterVm;
            curveVm.SetFilterById(config.FilterShape);
            var result = new HighPassXOverFilterViewModel(config, curveVm, palette, oemId, readOnly)
            {
                CurveColor = curveVm.CurveColor,
                CurveColorHighOpacity = curveVm.CurveColorHighOpacity,
            };

            return result;
        }

        /// <summary>
        /// Builds the VX limiter panel. Six quantised sequences are fetched, each is turned into a
        /// filter policy from one provider export, and each gets a dial cursor bound to the
        /// matching view-model property. The visibility flags and values are copied from the
        /// config.
        /// </summary>
        private VxLimiterViewModel Create(VxLimiterConfig subject, string oemId, bool readOnly)
        {
            var thresholdVoltLimits = _quantizedSeqProvider.Fetch(typeof(LimitThresholdVolts));
            var thresholdAscLimits = _quantizedSeqProvider.Fetch(typeof(LimitThreshold1));
            var overshootLimits = _quantizedSeqProvider.Fetch(typeof(LimitHeadroom1));
            var overshootHiLimits = _quantizedSeqProvider.Fetch(typeof(LimitHeadroom2));
            var thresholdHiLimits = _quantizedSeqProvider.Fetch(typeof(LimitThreshold2));
            var frequencyLimits = _quantizedSeqProvider.Fetch(typeof(LimitSplitFrequency));
            // The provider export is disposed when the method returns, after every policy and
            // cursor has been created.
            using (var filterFactory = _filterPolicyFactory.CreateExport())
            {
                var res = new VxLimiterViewModel( oemId, readOnly)
                {
                    Subject = subject,
                    ThresholdFilterPolicy = filterFactory.Value.Create(thresholdVoltLimits),
                    ThresholdAscFilterPolicy = filterFactory.Value.Create(thresholdAscLimits),
                    OvershootFilterPolicy = filterFactory.Value.Create(overshootLimits),
                    OvershootHiFilterPolicy = filterFactory.Value.Create(overshootHiLimits),
                    ThresholdHiFilterPolicy = filterFactory.Value.Create(thresholdHiLimits),
                    VxFrequencyFilterPolicy = filterFactory.Value.Create(frequencyLimits),
                    IsVxMode = subject.IsVxMode,
                    IsVxModeHidden = subject.IsVxModeHidden,
                    IsOvershootHidden = subject.IsOvershootHidden,
                    IsOvershootHiHidden = subject.IsOvershootHiHidden,
                    IsThresholdHidden = subject.IsThresholdHidden,
                    IsThresholdAscHidden = subject.IsThresholdAscHidden,
                    IsThresholdHiHidden = subject.IsThresholdHiHidden,
                    IsVxFrequencyHidden = subject.IsVxFrequencyHidden,
                    Overshoot = subject.Overshoot,
                    OvershootHi = subject.OvershootHi,
                    Threshold = subject.Threshold,
                    ThresholdAsc = subject.ThresholdAsc,
                    ThresholdHi = subject.ThresholdHi,
                    VxFrequency = subject.VxFrequency
                };

                // Each cursor shares its sequence with the policy of the same name above. For
                // example, the threshold dial and ThresholdFilterPolicy both step through the
                // volt-threshold values.
                var thresholdCursor = new DoubleDialCursorProvider(thresholdVoltLimits, () => res.Threshold,
                    v => res.Threshold = v);
                thresholdCursor.Situate();
                res.ThresholdDialCursor = thresholdCursor;

                var thresholdAscCursor = new DoubleDialCursorProvider(thresholdAscLimits, () => res.ThresholdAsc,
                    v => res.ThresholdAsc = v);
                thresholdAscCursor.Situate();
                res.ThresholdAscDialCursor = thresholdAscCursor;

                var overshootCursor = new DoubleDialCursorProvider(overshootLimits, () => res.Overshoot,
                    v => res.Overshoot = v);
                overshootCursor.Situate();
                res.OvershootDialCursor = overshootCursor;

                var overshootHiCursor = new DoubleDialCursorProvider(overshootHiLimits, () => res.OvershootHi,
                    v => res.OvershootHi = v);
                overshootHiCursor.Situate();
                res.OvershootHiDialCursor = overshootHiCursor;

                var thresholdHiCursor = new DoubleDialCursorProvider(thresholdHiLimits, () => res.ThresholdHi,
                    v => res.ThresholdHi = v);
                thresholdHiCursor.Situate();
                res.ThresholdHiDialCursor = thresholdHiCursor;

                var frequencyCursor = new DoubleDialCursorProvider(frequencyLimits, () => res.VxFrequency,
                    v => res.VxFrequency = v);
                frequencyCursor.Situate();
                res.VxFrequencyDialCursor = frequencyCursor;

                return res;
            }
        }

        /// <summary>
        /// Builds the amp-gain panel with one policy and one cursor over the AmpGain sequence. A
        /// null config is replaced with one holding the default gain captured at construction.
        /// </summary>
        private AscAmpGainViewModel Create(AscAmpGainConfig subject, string oemId, bool readOnly)
        {
            var gainLimits = _quantizedSeqProvider.Fetch(typeof(AmpGain));
            // The replacement config exists only as this view model's Subject. The channel config
            // passed in keeps its null.
            if (subject == null)
            {
                subject = new AscAmpGainConfig
                {
                    AmpGain = _defaultAmpGainValue
                };
            }
            using (var filterFactory = _filterPolicyFactory.CreateExport())
            {
                var res = new AscAmpGainViewModel( oemId, readOnly)
                {
                    Subject = subject,
                    AmpGainFilterPolicy = filterFactory.Value.Create(gainLimits),
                    AmpGain = subject.AmpGain
                };

                var gainCursor = new DoubleDialCursorProvider(gainLimits, () => res.AmpGain,
                    v => res.AmpGain = v);
                gainCursor.Situate();
                res.AmpGainDialCursor = gainCursor;

                return res;
            }
        }

        /// <summary>
        /// Builds the excursion limiter panel with frequency, minimum-frequency and threshold
        /// dials. Each dial has its own quantised sequence, filter policy and cursor.
        /// </summary>
        private XmaxLimiterViewModel Create(XMaxLimiterConfig subject, string oemId, bool readOnly)
        {
            var excursionThresholdLimits = _quantizedSeqProvider.Fetch(typeof(LimitExcursionThreshold));
            var excursionFrequencyLimits = _quantizedSeqProvider.Fetch(typeof(LimitExcursionFrequency));
            var excursionMinFrequencyLimits = _quantizedSeqProvider.Fetch(typeof(LimitExcursionMinFrequency));
           
            using (var filterFactory = _filterPolicyFactory.CreateExport())
            {
                var res = new XmaxLimiterViewModel(oemId, readOnly)
                {
                    Subject = subject,
                    FrequencyFilterPolicy = filterFactory.Value.Create(excursionFrequencyLimits),
                    MinFrequencyFilterPolicy = filterFactory.Value.Create(excursionMinFrequencyLimits),
                    ThresholdFilterPolicy = filterFactory.Value.Create(excursionThresholdLimits),
                    Frequency = subject.Frequency,
                    IsFrequencyHidden = subject.IsFrequencyHidden,
                    IsMinFrequencyHidden = subject.IsMinFrequencyHidden,
                    MinFrequency = subject.MinFrequency,
                    IsThresholdHidden = subject.IsThresholdHidden,
                    Threshold = subject.Threshold
                };

                var frequencyCursor = new DoubleDialCursorProvider(excursionFrequencyLimits, () => res.Frequency,
                    v => res.Frequency = v);
                frequencyCursor.Situate();
                res.FrequencyDialCursor = frequencyCursor;

                var minFrequencyCursor = new DoubleDialCursorProvider(excursionMinFrequencyLimits,
                    () => res.MinFrequency,
                    v => res.MinFrequency = v);
                minFrequencyCursor.Situate();
                res.MinFrequencyDialCursor = minFrequencyCursor;

                var thresholdCursor = new DoubleDialCursorProvider(excursionThresholdLimits, () => res.Threshold,
                    v => res.Threshold = v);
                thresholdCursor.Situate();
                res.ThresholdDialCursor = thresholdCursor;


                return res;
            }
        }

        /// <summary>
        /// Builds the thermal limiter panel with threshold, attack and release dials. The pattern
        /// is the same as the other limiters: fetch sequence, create policy, build cursor, Situate,
        /// assign.
        /// </summary>
        private TmaxLimiterViewModel Create(TMaxLimiterConfig subject, string oemId, bool readOnly)
        {
            var thermalThresholdLimits = _quantizedSeqProvider.Fetch(typeof(LimitThermalThreshold));
            var thermalAttackLimits = _quantizedSeqProvider.Fetch(typeof(LimitThermalAttackTime));
            var thermalReleaseLimits = _quantizedSeqProvider.Fetch(typeof(LimitThermalReleaseTime));
            using (var filterFactory = _filterPolicyFactory.CreateExport())
            {
                var res = new TmaxLimiterViewModel( oemId, readOnly)
                {
                    Subject = subject,
                    AttackFilterPolicy = filterFactory.Value.Create(thermalAttackLimits),
                    ReleaseFilterPolicy = filterFactory.Value.Create(thermalReleaseLimits),
                    ThresholdFilterPolicy = filterFactory.Value.Create(thermalThresholdLimits),
                    Attack = subject.Attack,
                    IsAttackHidden = subject.IsAttackHidden,
                    IsReleaseHidden = subject.IsReleaseHidden,
                    Release = subject.Release,
                    IsThresholdHidden = subject.IsThresholdHidden,
                    Threshold = subject.Threshold
                };

                var attackCursor = new DoubleDialCursorProvider(thermalAttackLimits, () => res.Attack,
                    v => res.Attack = v);
                attackCursor.Situate();
                res.AttackDialCursor = attackCursor;

                var releaseCursor = new DoubleDialCursorProvider(thermalReleaseLimits, () => res.Release,
                    v => res.Release = v);
                releaseCursor.Situate();
                res.ReleaseDialCursor = releaseCursor;

                var thresholdCursor = new DoubleDialCursorProvider(thermalThresholdLimits, () => res.Threshold,
                    v => res.Threshold = v);
                thresholdCursor.Situate();
                res.ThresholdDialCursor = thresholdCursor;

                return res;
            }
        }

        /// <summary>
        /// Maps each filter to a palette entry whose captions and full names come from the strings
        /// provider. The entries are split into five read-only group lists. AllFilters holds every
        /// entry, including any whose group is none of the five. An empty input leaves every list
        /// empty.
        /// </summary>
        private void Initialize(FilterSelectionPaletteViewModel palette, IReadOnlyList<IAgnosticSupportedFilter> filters)
        {
            // ShapeId takes DeviceValue. The Create methods rely on this when they match a
            // config's FilterShape against ShapeId.
            var supportedFilters = filters.Select(i => new SupportedFilterViewModel
            {
                ShapeId = i.DeviceValue,
                Caption = _stringsProvider.FetchFilterCaption(i.Name),
                FullName = _stringsProvider.FetchFilterFullName(i.Name),
                Group = i.Group
            }).ToList();

            palette.ButterworthFilters = supportedFilters.Where(i => i.Group == SupportedFilterGroup.Butterworth)
                .ToList().AsReadOnly();
            palette.BesselFilters = supportedFilters.Where(i => i.Group == SupportedFilterGroup.Bessel).ToList()
                .AsReadOnly();
            palette.LinkwitzRileyFilters = supportedFilters.Where(i => i.Group == SupportedFilterGroup.LinkwitzRiley)
                .ToList().AsReadOnly();
            palette.HardmanFilters = supportedFilters.Where(i => i.Group == SupportedFilterGroup.Hardman).ToList()
                .AsReadOnly();
            palette.MiscFilters = supportedFilters.Where(i => i.Group == SupportedFilterGroup.Miscellaneous).ToList()
                .AsReadOnly();
            palette.AllFilters = supportedFilters.AsReadOnly();
        }

        /// <summary>
        /// Builds the input channel view model, with gain and delay dials and an Eq chart. The
        /// chart holds the high-pass, low shelves, bells and FIR high shelf, plus their sum. The
        /// channel is stored on result, and it and its points are registered in sharedLists. The
        /// XOver chart is added later by BuildXoverForInput.
        /// </summary>
        private void Create(InputDspConfig config, PresetViewModel result, SharedLists sharedLists, IPresetLibraryReadOnly presetLibraryReadOnly)
        {
            // One provider export serves both input dials and is disposed at the end of the
            // method.
            using (var inputGainFilterPolicyProvider = _filterPolicyFactory.CreateExport())
            {
                var gainItems = _quantizedSeqProvider.Fetch(typeof(InputGain));
                var gainFilter = inputGainFilterPolicyProvider.Value.Create(gainItems);
                var delayTimeItems = _quantizedSeqProvider.Fetch(typeof(InputDelayTime));
                var delayTimeFilter = inputGainFilterPolicyProvider.Value.Create(delayTimeItems);
                var charts = new Dictionary<ChartTypes, Chart>();
                var dsp = new InputDspViewModel(result.OemId)
                {
                    Subject = config,
                    GainFilter = gainFilter,
                    DelayTimeFilter = delayTimeFilter,
                    Name = config.Name,
                    Gain = config.Gain,
                    IsGainHidden = config.IsGainHidden,
                    DelayTime = config.Delay,
                    DisplayDelayTime = $"{config.Delay}ms",
                    IsDelayTimeHidden = config.IsDelayHidden,
                    IsMuted = config.IsMuted,
                    Polarity = config.Polarity,
                    IsPolarityHidden = config.IsPolarityHidden,
                    Charts = charts,
                    IsReadOnly = presetLibraryReadOnly?.IsReadOnly ?? false
                };

                var gainCursor = new DoubleDialCursorProvider(gainItems, () => dsp.Gain, v => dsp.Gain = v);
                gainCursor.Situate();
                dsp.GainDialCursor = gainCursor;

                var delayTimeCursor = new DoubleDialCursorProvider(delayTimeItems, () => dsp.DelayTime, v =>
                {
                    if (dsp.DelayTime != v)
                    {
                        dsp.DisplayDelayTime = $"{v}ms";
                    }
                });
                delayTimeCursor.Situate();
                dsp.DelayTimeDialCursor = delayTimeCursor;

                sharedLists.StateChangedTrackers.Add(dsp);
                sharedLists.SessionStateChangedTrackers.Add(dsp);
                // Assigned before the EQ is built. BuildXoverForInput and the pane selection in
                // Create need this property set.
                result.InputDspChannel = dsp;

                var bells = config.Eq.Bells.Select(i => CreateInputBell(i,
                    $"bell {i.Index} / In / Preset / {result.PresetRecoveryProvider.Preset.SerialNo} / {result.PresetRecoveryProvider.Preset.Id}",
                    typeof(BellGainInput), typeof(BellFrequencyInput), typeof(BellWidthInput), result.OemId)).ToList();

                // The input high-pass and the FIR high shelf are single points, unlike the shelf
                // and bell lists.
                var hps = Create(config.Eq.HighPass, $"High Pass / In /Preset / {result.PresetRecoveryProvider.Preset.SerialNo} / {result.PresetRecoveryProvider.Preset.Id}", result.OemId);
                sharedLists.StateChangedTrackers.Add(hps);
                var firHighShelfVm = Create(config.Eq.FirHighShelf, $"FIR / In / Preset / {result.PresetRecoveryProvider.Preset.SerialNo} / {result.PresetRecoveryProvider.Preset.Id}", result.OemId);
                sharedLists.StateChangedTrackers.Add(firHighShelfVm);

                var lowShelfs = config.Eq.LowShelfs.Select(i => CreateLowShelf(i,
                    $"Low Shelf {i.Id} / In / Preset / {result.PresetRecoveryProvider.Preset.SerialNo} / {result.PresetRecoveryProvider.Preset.Id}",
                    typeof(EqLowShelfFrequencyInput), typeof(EqLowShelfGainInput),
                    typeof(EqLowShelfSlopeInput), result.OemId)).ToList();
                sharedLists.StateChangedTrackers.AddRange(lowShelfs);
                // Tracker order on the input is channel, high-pass, FIR high shelf, low shelves,
                // then bells.
                sharedLists.StateChangedTrackers.AddRange(bells);

                var inEq = new Chart
                {
                    ChartType = ChartTypes.Eq,
                    ChartStyle = _graphingConfig.EqChartStyle,
                    Curves = new ObservableCollection<ResponseCurveBase>(),
                    Points = new ObservableCollection<BindableBase>()
                };


                // Curve order is high-pass, low shelves, bells, FIR high shelf, and then the sum
                // curve.
                inEq.Curves.Add(hps.Curve);
                inEq.Curves.AddRange(lowShelfs.Select(i => i.Curve));
                inEq.Curves.AddRange(bells.Select(i => i.Curve));
                inEq.Curves.Add(firHighShelfVm.Curve);

                // The sum covers bells, low shelves, the high-pass and the FIR high shelf.
                var frequencyResponseCollections = bells.Select(i => i.Curve.FrequencyResponse).ToList<FrequencyResponseCollection>();
                frequencyResponseCollections.AddRange(lowShelfs.Select(i => i.Curve.FrequencyResponse));
                frequencyResponseCollections.Add(hps.Curve.FrequencyResponse);
                frequencyResponseCollections.Add(firHighShelfVm.Curve.FrequencyResponse);

                // Fixed key, distinct from the output key "preset.out.eq.sum.curve".
                var summedResponse = new SummedFrequencyResponseCollection("preset.eq.sum.curve", _eventAggregator);
                summedResponse.Subscribe(frequencyResponseCollections);

                var sumCurve =
                    _curveBuilder.CreateSumCurve(
                        $"SumEQ / Input / Preset / {result.PresetRecoveryProvider.Preset.SerialNo} / {result.PresetRecoveryProvider.Preset.Id}",
                        Resources.SumEqCurveTitle, _inputCurveBrushFactory.CreateSigmaLineBrush(), summedResponse,
                        _graphingConfig.EqChartStyle, -15, 15);
                inEq.Curves.Add(sumCurve);
                // Points start with the high-pass. Labels then sit before the shelves, the bells
                // and the FIR high shelf.
                inEq.Points.Add(hps);
                inEq.Points.Add(new ShelfEqLablesViewModel(result.OemId));
                inEq.Points.AddRange(lowShelfs);
                inEq.Points.Add(new BellCurveEqLabelsViewModel(result.OemId));
                inEq.Points.AddRange(bells);
                inEq.Points.Add(new InputFirHighShelfLabelViewModel(result.OemId));
                inEq.Points.Add(firHighShelfVm);
                // Keyed by the chart's own ChartType, so the key is Eq.
                charts.Add(inEq.ChartType, inEq);

                // At this point Charts holds only the Eq chart, so only its curves are flagged.
                // The input's crossover curves are the output curves, which the output builders
                // flag.
                SetReadonlyCurveNonDraggable(presetLibraryReadOnly, dsp.Charts.Values);

                // The input channel opens on its EQ chart.
                dsp.SelectedChart = inEq;
            }
        }

        /// <summary>
        /// Use for low shelf only.
        /// </summary>
        private LowShelfCurveParamViewModel CreateLowShelf(ShelfEqPoint point, string name, Type eqLowShelfFrequencyType,
            Type eqLowShelfGainType, Type eqLowShelfSlopeType, string oemId)
        {
            // The three Type arguments choose input or output quantised sequences. The same
            // builder therefore serves both channel kinds.
            var gainFilterItemList = _quantizedSeqProvider.Fetch(eqLowShelfGainType);
            var frequencyFilterItemList = _quantizedSeqProvider.Fetch(eqLowShelfFrequencyType);
            var slopeFilterItemList = _quantizedSeqProvider.Fetch(eqLowShelfSlopeType);
            // Brushes are keyed by the shelf's Id, so shelves with different ids can get different
            // colours.
            var brushes = _inputCurveBrushFactory.CreateLowShelfsBrushes(point.Id);
            using (var viewModelFac = _shelfCurveFactory.CreateExport())
            {
                // The curve builds its own gain, frequency and slope filters and cursors. The view
                // model below reuses those rather than creating new ones.
                var curve = viewModelFac.Value.CreateLowShelfCurve(name, Resources.LowShelfCurveTitle, brushes, _graphingConfig.EqChartStyle,
                    _graphingConfig.EqResponseRange, gainFilterItemList, frequencyFilterItemList, slopeFilterItemList,
                    point.Frequency, point.Gain, point.Slope, false);

                curve.IsVisible = true;

                // The backing fields are set directly instead of through the properties, so the
                // initial values are loaded without going through the property setters.
                var vm = new LowShelfCurveParamViewModel(oemId)
                {
                    Subject = point,
                    Title = Resources.LowShelfCurveParamTitle,
                    GainFilter = curve.GainFilter,
                    SlopeFilter = curve.SlopeFilter,
                    FrequencyFilter = curve.FrequencyFilter,
                    Curve = curve,
                    CurveColor = brushes.RestingStroke,
                    CurveColorHighOpacity = brushes.InputFocusStroke,

                    _slope = point.Slope,
                    IsSlopeHidden = point.IsSlopeHidden,
                    _gain = point.Gain,
                    IsGainHidden = point.IsGainHidden,
                    _frequency = point.Frequency,
                    IsFrequencyHidden = point.IsFrequencyHidden,
                    GainDialCursor = curve.GainCursor,
                    FrequencyDialCursor = curve.FrequencyCursor,
                    SlopeDialCursor = curve.SlopeCursor
                };

                return vm;
            }
        }

        /// <summary>
        /// Use for high shelf only.
        /// </summary>
        private HighShelfCurveParamViewModel CreateHighShelf(ShelfEqPoint point, string name,
            Type eqLowShelfFrequencyType, Type eqLowShelfGainType,
            Type eqLowShelfSlopeType, string oemId)
        {
            // Despite the parameter names, these are whatever types the caller passes. The output
            // Create passes high-shelf types.
            var gainFilterItemList = _quantizedSeqProvider.Fetch(eqLowShelfGainType);
            var frequencyFilterItemList = _quantizedSeqProvider.Fetch(eqLowShelfFrequencyType);
            var slopeFilterItemList = _quantizedSeqProvider.Fetch(eqLowShelfSlopeType);
            // A single high-shelf brush set with no index, so every high shelf gets the same
            // colours.
            var brush = _outputCurveBrushFactory.CreateHighShelfBrushes();
            using (var viewModelFac = _shelfCurveFactory.CreateExport())
            {
                var curve = viewModelFac.Value.CreateHighShelfCurve(name, Resources.HighShelfCurveTitle, brush, _graphingConfig.EqChartStyle,
                    _graphingConfig.EqResponseRange, gainFilterItemList, frequencyFilterItemList, slopeFilterItemList,
                    point.Frequency, point.Gain, point.Slope, false);

                curve.IsVisible = true;
                // This view model takes the curve through its constructor. The low-shelf view
                // model receives it as a property instead.
                var vm = new HighShelfCurveParamViewModel(curve, oemId)
                {
                    Subject = point,
                    Title = Resources.HighShelfCurveParamTitle,
                    GainFilter = curve.GainFilter,
                    SlopeFilter = curve.SlopeFilter,
                    FrequencyFilter = curve.FrequencyFilter,
                    IsSlopeHidden = point.IsSlopeHidden,
                    IsGainHidden = point.IsGainHidden,
                    IsFrequencyHidden = point.IsFrequencyHidden,
                    CurveColor = brush.RestingStroke,
                    CurveColorHighOpacity = brush.InputFocusStroke,
                    _gain = point.Gain,
                    _frequency = point.Frequency,
                    _slope = point.Slope,
                    GainDialCursor = curve.GainCursor,
                    FrequencyDialCursor = curve.FrequencyCursor,
                    SlopeDialCursor = curve.SlopeCursor
                };
                return vm;
            }
        }
        
        /// <summary>
        /// Builds an output bell whose curve carries the point's all-pass flag. The view model's
        /// IsAllPassFilterMode is copied back from the built curve rather than from the config.
        /// </summary>
        private OutputBell CreateOutputBell(BellEqConfigPointConfig point, string name,
            Type bellGainType, Type bellFrequencyType, Type bellWidthType, string oemId)
        {

            var gainFilterItemList = _quantizedSeqProvider.Fetch(bellGainType);
            var frequencyFilterItemList = _quantizedSeqProvider.Fetch(bellFrequencyType);
            var widthFilterItemList = _quantizedSeqProvider.Fetch(bellWidthType);

            using (var viewModelFac = _bellCurveFactory.CreateExport())
            {
            // The curve label is the one-based index. For example, Index 0 gives "1".
            var curve = viewModelFac.Value.Create(name, (point.Index + 1).ToString(), 
                _graphingConfig.EqResponseRange, _outputCurveBrushFactory.CreateBellBrushes(point.Index), _graphingConfig.EqChartStyle,
                gainFilterItemList, frequencyFilterItemList,
                widthFilterItemList, point.Frequency, point.Gain, point.Width, point.IsAllPassFilterOn);

            curve.IsVisible = true;
            // A second brush set is requested for the same index. Its strokes become the view
            // model's colours.
            var bellColor = _outputCurveBrushFactory.CreateBellBrushes(point.Index);
            var vm = new OutputBell(oemId)
            {
                Subject = point,
                Title = $"{point.Index + 1}",
                GainFilter = curve.GainFilter,
                WidthFilter = curve.WidthFilter,
                FrequencyFilter = curve.FrequencyFilter,
                Curve = curve,
                CurveColor = bellColor.RestingStroke,
                CurveColorHighOpacity = bellColor.InputFocusStroke,
                Frequency = point.Frequency,
                IsFrequencyHidden = point.IsFrequencyHidden,
                Gain = point.Gain,
                IsGainHidden = point.IsGainHidden,
                Width = point.Width,
                DisplayWidth = $"{point.Width}oct",
                IsWidthHidden = point.IsWidthHidden,
                GainDialCursor = curve.GainCursor,
                WidthDialCursor = curve.WidthCursor,
                FrequencyDialCursor = curve.FrequencyCursor,
                IsAllPassFilterMode = curve.IsAllPassFilterMode
            };

            return vm;

        }
        }

        /// <summary>
        /// Input counterpart of CreateOutputBell. Its brushes come from the input factory, and it
        /// always passes false where the output bell passes the all-pass flag.
        /// </summary>
        private InputBellResponseCurveParamViewModel CreateInputBell(BellEqConfigPointConfig point, string name,
            Type bellGainType, Type bellFrequencyType, Type bellWidthType, string oemId)
        {

            var gainFilterItemList = _quantizedSeqProvider.Fetch(bellGainType);
            var frequencyFilterItemList = _quantizedSeqProvider.Fetch(bellFrequencyType);
            var widthFilterItemList = _quantizedSeqProvider.Fetch(bellWidthType);
            
            using (var viewModelFac = _bellCurveFactory.CreateExport())
            {
                // Same one-based label as the output bell. The internal name still uses the raw
                // index.
                var curve = viewModelFac.Value.Create(name, (point.Index + 1).ToString(),
                _graphingConfig.EqResponseRange, _inputCurveBrushFactory.CreateBellBrushes(point.Index), _graphingConfig.EqChartStyle,
                gainFilterItemList, frequencyFilterItemList,
                widthFilterItemList, point.Frequency, point.Gain, point.Width, false);

            curve.IsVisible = true;
            var bellColor = _inputCurveBrushFactory.CreateBellBrushes(point.Index);
            var vm = new InputBellResponseCurveParamViewModel( oemId)
            {
                Subject = point,
                Title = $"{point.Index + 1}",
                GainFilter = curve.GainFilter,
                WidthFilter = curve.WidthFilter,
                FrequencyFilter = curve.FrequencyFilter,
                Curve = curve,
                CurveColor = bellColor.RestingStroke,
                CurveColorHighOpacity = bellColor.InputFocusStroke,
                Frequency = point.Frequency,
                IsFrequencyHidden = point.IsFrequencyHidden,
                Gain = point.Gain,
                IsGainHidden = point.IsGainHidden,
                Width = point.Width,
                DisplayWidth = $"{point.Width}oct",
                IsWidthHidden = point.IsWidthHidden,
                GainDialCursor = curve.GainCursor,
                WidthDialCursor = curve.WidthCursor,
                FrequencyDialCursor = curve.FrequencyCursor
            };

            return vm;
            }
        }

        /// <summary>
        /// Builds an output FIR curve. When the point has taps, the curve's response is computed
        /// from them. A memento of that response is taken, and the response is flattened if the
        /// point is disabled. The view model export is then created and initialised on the
        /// dispatcher, and its lifetime context is returned to the caller.
        /// </summary>
        private ExportLifetimeContext<OutputFirResponseCurveParamViewModel> Create(OutputFirEqPoint point, string name,
            ResponseFreqRangeCollection responseRange, IEqCurveColors colors, string oemId)
        {
            var curve = _curveBuilder.CreateOutputFirEqCurve(name, $"fir {point.Index}", colors, responseRange, _graphingConfig.EqChartStyle);
            // Without taps, the curve keeps whatever response the builder gave it, and no
            // conversion runs.
            if (point.Taps != null)
            {
                // Converting the taps is the first use of the lazy converter, so it is resolved
                // here.
                var taps = _tapsConverter.Value.Parse(point.Taps);
                var response = curve.Calculator.Calc(taps, 20);
                curve.FrequencyResponse.Initialize(response);
            }

            // The memento is captured before any flattening, so it holds the computed response.
            // With no current Application, the null-conditional leaves Memento null.
            curve.Memento = Application.Current?.Dispatcher.Invoke(() => curve.FrequencyResponse.CreateMemento());

            // A disabled point shows a flat response, while the memento keeps the computed one.
            if (!point.IsEnabled)
            {
                SafeGuiInvoker.TryInvoke(()=> curve.FrequencyResponse.Flatten(), true);
            }

            var vm = Application.Current?.Dispatcher.Invoke(() =>
            {
                // Properties are set before Init is called with the point and OEM id.
                var vmExport = _outputFirVmFactory.CreateExport();
                vmExport.Value.Curve = curve;
                vmExport.Value.CurveColorHighOpacity = colors.InputFocusStroke;
                vmExport.Value.CurveColor = colors.RestingStroke;
                vmExport.Value.DeviceBrandId = oemId;
                vmExport.Value.Init(point, oemId);
                return vmExport;
            });

            // With no current Application this returns null, and the caller's later .Value access
            // would fail.
            return vm;
        }

        /// <summary>
        /// Builds the input high-pass point. The curve uses a cloned EQ range, and the filter
        /// palette is selected by the config's shape. The frequency dial is taken from the curve.
        /// The activation command brings the filter back in at the first range frequency after the
        /// curve's out limit.
        /// </summary>
        private InputHighPassFilterParamViewModel Create(InputHighPassEqPointConfig subject, string name, string oemId)
        {
            var curveColors = _inputCurveBrushFactory.CreateHighPassBrushes();

            var frequencyFilterItemList = _quantizedSeqProvider.Fetch(typeof(HpfFrequency));
            var hpFilters = _limitsProvider.InputHighPassFilters.Select(i => new HpFilter
            {
                DeviceValue = i.DeviceValue,
                Group = i.Group,
                Name = i.Name
            }).ToList<ISupportedFilter>();
            using (var viewModelFac = _highPassCurveFac.CreateExport())
            {
                // The cloned range keeps this curve's frequency points separate from the shared EQ
                // range.
                var curve = viewModelFac.Value.Create(name, Resources.HpfCurveTitle,_graphingConfig.EqChartStyle,
                    (ResponseFreqRangeCollection)_graphingConfig.EqResponseRange.Clone(), -15, frequencyFilterItemList, subject.Frequency,
                    hpFilters, subject.FilterShape);

                curve.IsVisible = true;
                var palette = new FilterSelectionPaletteViewModel();
                Initialize(palette, _limitsProvider.InputHighPassFilters);
                // First throws if the config's shape is not in the input high-pass limits.
                var filterVm = palette.AllFilters.First(i => i.ShapeId == subject.FilterShape);
                palette.Filter = filterVm;
                var vm = new InputHighPassFilterParamViewModel(oemId)
                {
                    Subject = subject,
                    Curve = curve,
                    FilterPalette = palette,
                    FrequencyFilter = curve.FrequencyFilter,
                    Title = Resources.HpfCurveTitle,
                    CurveColor = curveColors.RestingStroke,
                    CurveColorHighOpacity = curveColors.InputFocusStroke,
                    FrequencyOutLimit = curve.FrequencyOutLimit,
                    IsFrequencyHidden = subject.IsFrequencyHidden,
                    _frequency = subject.Frequency,
                    _isOut = curve.IsOut,
                    IsShapeHidden = subject.IsFilterShapeHidden,
                };

                // IsOut is cleared before Frequency is set, so the new frequency is applied to an
                // active filter. The lookup uses the shared EQ range, not the clone the curve
                // holds.
                vm.ActivateCommand = new DelegateCommand(() =>
                {
                    vm.IsOut = false;
                    var equ = _graphingConfig.EqResponseRange.FindAfterOrDefault(curve.FrequencyOutLimit.Value);
                    vm.Frequency = equ.Frequency;
                });

                vm.FrequencyDialCursor = curve.FrequencyDialCursor;

                return vm;
            }
        }

        /// <summary>
        /// Builds the input FIR high shelf. The slope sequence comes from the input low-shelf slope
        /// type. The view model's frequency, gain and enabled state are read back from the built
        /// curve, while the hidden flags come from the config.
        /// </summary>
        private InputFirHighShelfResponseCurveParamViewModel Create(InputFirEqPoint point, string name, string oemId)
        {
            var curveFrequencyFilterItemList = _quantizedSeqProvider.Fetch(typeof(EqHighShelfFirFrequencyInput));
            var curveGainFilterItemList = _quantizedSeqProvider.Fetch(typeof(EqHighShelfFirGainInput));
            var curveSlopeItemList = _quantizedSeqProvider.Fetch(typeof(EqLowShelfSlopeInput));
            var brush = _inputCurveBrushFactory.CreateFirHighShelfBrushes();
            using (var viewModelFac = _shelfCurveFactory.CreateExport())
            {
                var curve = viewModelFac.Value.CreateInputFirHighShelfCurve(name, Resources.FirCurveTitle, brush, _graphingConfig.EqChartStyle,
                    _graphingConfig.EqResponseRange, curveGainFilterItemList, curveFrequencyFilterItemList, curveSlopeItemList,
                    point.Frequency, point.Gain, point.IsEnabled);

                curve.IsVisible = true;
                var vm = new InputFirHighShelfResponseCurveParamViewModel(oemId)
                {
                    Subject = point,
                    Curve = curve,
                    Title = Resources.FirCurveTitle,
                    CurveColor = brush.RestingStroke,
                    CurveColorHighOpacity = brush.InputFocusStroke,
                    GainFilter = curve.GainFilter,
                    GainDialCursor = curve.GainCursor,
                    FrequencyFilter = curve.FrequencyFilter,
                    FrequencyDialCursor = curve.FrequencyCursor,
                    Frequency = curve.Frequency,
                    Gain = curve.Gain,
                    IsEnabledHidden = point.IsEnabledHidden,
                    IsFrequencyHidden = point.IsFrequencyHidden,
                    IsGainHidden = point.IsGainHidden,
                    IsEnabled = curve.IsEnabled
                };
                return vm;
            }
        }

        /// <summary>
        /// Carries one crossover or input high-pass limit entry as an ISupportedFilter. The setters
        /// are internal, so only code in this assembly fills them.
        /// </summary>
        private sealed class HpFilter : ISupportedFilter
        {
            public int DeviceValue { get; internal set; }
            public string Name { get; internal set; }
            public SupportedFilterGroup Group { get; internal set; }
        }

        /// <summary>
        /// Same shape as HpFilter but a separate type, used for the low-pass lists.
        /// </summary>
        private sealed class LpFilter : ISupportedFilter
        {
            public int DeviceValue { get; internal set; }
            public string Name { get; internal set; }
            public SupportedFilterGroup Group { get; internal set; }

        }

        private sealed class UnknownOemInfo : IOemInfo
        {
            public UnknownOemInfo(string url)
            {
                // Each unknown account gets a fresh Id built from the current clock ticks, so two
                // unknown presets opened at different moments never share an Id. That Id also
                // never matches a component-name provider, so the output channels fall back to the
                // "evtalin" names.
                Id = $"unknown/oem/{DateTime.Now.Ticks}";
                Url = url;
                SupportedModels = new List<ISupportedDeviceModel>();
            }

            public string Id { get; }
            public OemType OemType => OemType.Pseudo;
            public string Notes => Resources.UnknownOemNotes;
            public string OemName => Resources.UnknownOemUpdateRequiredMsg;

            public IEnumerable<ISupportedDeviceModel> SupportedModels { get; }
            public string Url { get; }
        }

        /// <summary>
        /// Collects, during one Create call, every persistable-state tracker, every session-state
        /// tracker and every output channel. The lists are filled in build order and then exposed
        /// on the preset view model.
        /// </summary>
        private sealed class SharedLists
        {
            public List<INotifyPersistableSessionStateChanged> SessionStateChangedTrackers { get; }
            public List<INotifyPersistableStateChanged> StateChangedTrackers { get; }

            public List<OutputDspViewModel> OutputDspChannels { get; }

            public SharedLists()
            {
                SessionStateChangedTrackers = new List<INotifyPersistableSessionStateChanged>();
                StateChangedTrackers = new List<INotifyPersistableStateChanged>();
                OutputDspChannels = new List<OutputDspViewModel>();
            }
        }
    }
}
