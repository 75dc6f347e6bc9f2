/*
 * Shows the EQ or crossover graph for several selected output channels at once, filling the Points
 * and Curves collections that the view binds to. A multi-channel selection event loads the chosen
 * channels in the mode held by the persisted MultiOutputChannelGraphMode setting. A later change
 * of that setting reloads the last selection in the new mode. Single output, input or no-module
 * selection events clear the shown values. EQ and crossover artefacts are each built once and then
 * reused, while limiter exports are created again on every crossover load. The shared busy
 * observer is told busy and then ready around each load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.TuneDriveModule.Module.Properties;
using Daltetia.TuneDriveModule.Module.Providers;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// The shared creation policy gives every importer one instance, so the constructor's event and
    /// settings subscriptions are made once.
    /// </summary>
    [Export( typeof( MultipleOutputChannelsEqViewModel ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal sealed class MultipleOutputChannelsEqViewModel : BindableBase
    {
        [ImportingConstructor]
        public MultipleOutputChannelsEqViewModel(IEventAggregator eventAggregator,
                                                 CrossViewModelReadyBusyObserver busyIndicator,
                                                 SharedCurveGraphingConfiguration graphingConfig,
                                                 [ImportMany] IEnumerable<ExportFactory<IMultipleOutputDeviceLimiterFeature, IExportDeviceLimiterFeatureMetadata>> limiterFactories,
                                                 ExportFactory<BuildMultiSelectEqArtifactsProvider> eqArtefactsProvider,
                                                 ExportFactory<BuildMultiSelectXoverArtifactsProvider> xoverArtefactsProvider)
        {
            _xoverArtefactsProvider = xoverArtefactsProvider;
            _eqArtefactsProvider = eqArtefactsProvider;
            _limiterFactories = limiterFactories;
            // Starts empty so the DisposeOf pass at the start of the first crossover load does
            // nothing.
            _currentlimiterExports = new List<ExportLifetimeContext<IMultipleOutputDeviceLimiterFeature>>();
            _busyIndicator = busyIndicator;
            // Registers this view model before any ViewBusy or ViewReady call made by the load
            // methods.
            busyIndicator.Register(this);
            _eva = eventAggregator;
            Points = new ObservableCollection<object>();
            Curves = new ObservableCollection<ResponseCurveBase>();
            _currentSelection = new CurrentSelection<IOutputDspModel>();

            try
            {
                // Reading the setting is only a probe: if the stored value cannot be read, the
                // catch resets it to Eq and saves it.
                var _ = Properties.Settings.Default.MultiOutputChannelGraphMode;
            }
            catch (Exception)
            {
                Properties.Settings.Default.MultiOutputChannelGraphMode = MultipleOutputChannelSelectedGraphType.Eq;
                Properties.Settings.Default.Save();
            }
            finally
            {
                // Attached in finally so it is hooked up whether or not the probe failed, and
                // after the reset, so the Eq assignment in catch does not start a load.
                Properties.Settings.Default.PropertyChanged += async (s, e) => await Default_PropertyChanged( s, e );
            }

            _eva.GetEvent<MultiOutputChannelsSelectedEvent>().Subscribe(async e =>
            {
                // The projection is deferred, so _selection keeps a query over the event payload
                // that is evaluated again on each later enumeration.
                var channelsInfo = e.Select(t => Tuple.Create(t.Item1, t.Item2));
                
                switch (Properties.Settings.Default.MultiOutputChannelGraphMode)
                {
                    case MultipleOutputChannelSelectedGraphType.Eq:
                        // A load happens only when CompareExchange on the selected output models
                        // returns true.
                        if (_currentSelection.CompareExchange(e.Select(i => i.Item2)))
                        {
                            _selection = channelsInfo;
                            if (_selection != null)
                                await LoadEq(channelsInfo);
                        }
                    break;
                    case MultipleOutputChannelSelectedGraphType.Xover:
                        if (_currentSelection.CompareExchange(e.Select(i => i.Item2)))
                        {
                            _selection = channelsInfo;
                            if (_selection != null)
                                await LoadXover(channelsInfo);
                        }
                    break;
                    default:
                        throw new NotImplementedException();
                }
            });

            // Any of these three events clears the multi-channel values currently shown.
            _eva.GetEvent<NoDriveModuleSelectionEvent>().Subscribe(ClearSelection);
            _eva.GetEvent<OutputChannelSelectedEvent>().Subscribe(_ => ClearSelection());
            _eva.GetEvent<InputChannelSelectedEvent>().Subscribe(_ => ClearSelection());
            
            _graphingConfig = graphingConfig;
            // Initial chart style until a load replaces it with the artefacts' own style.
            ChartStyle = _graphingConfig.EqChartStyle;
        }

        private void ClearSelection()
        {
            // Returns early when nothing is shown, which leaves _currentSelection and _selection
            // as they were.
            if (!Points.Any())
                return;

            // Only the multi-value parameter view models are cleared; separators and limiters stay
            // in Points.
            var points = Points.OfType<MultiValueResponseCurveParamViewModelBase>().ToList();
            points.ForEach(p => p.Clear());
            // Resetting both the tracked selection and _selection means a later graph-mode change
            // does not reload until a new selection arrives.
            _currentSelection.Clear();
            _selection = null;
        }

        private async Task LoadXover(IEnumerable<Tuple<DriveModule, IOutputDspModel>> selection)
        {
            Points.Clear();
            // calling Dispose() will release this provider for all the non-selected curves
            _currentlimiterExports.ForEach(p => p.DisposeOf());
            
            _busyIndicator.ViewBusy(this);

            // Crossover artefacts are created on first use only; the provider export is disposed
            // at once, while the Result it returned is kept.
            if (_xOverArtefacts is null)
            {
                using(var preparedArtefactsProvider = _xoverArtefactsProvider.CreateExport())
                {
                    _xOverArtefacts = preparedArtefactsProvider.Value.Create();
                }
            }
            // Every crossover point that is a multi-select artifact gets the full channel
            // selection.
            _xOverArtefacts.Points.OfType<IMultiSelectXoverArtifact>().ToList().ForEach(i => i.Init(selection));
            
            // Distinct model numbers of the selected devices; three channels from two model A
            // devices and one model B device give {A, B}.
            var selectedModelsNumbers = selection.Select(i => (SupportedModelTypes)i.Item1.SourceDevice.DeviceInfo.ModelNo).Distinct();

            // find the limiters common to all selected models
            var limiterTypes = _limiterFactories
                .Where(i => i.Metadata.SupportedModels.Contains(selectedModelsNumbers.First()))
                .Select(i => i.Metadata.Type).ToList();

            // Narrows the list to limiter types every model supports; if A supports {X, Y} and B
            // supports {Y, Z}, only Y is kept. The selection must not be empty, because First
            // throws on an empty sequence.
            foreach(var model in selectedModelsNumbers.Skip(1))
            {
                var limitersForSelectedItem = _limiterFactories
                                            .Where(i => i.Metadata.SupportedModels.Contains(model))
                                            .Select(i => i.Metadata.Type);
                limiterTypes = limiterTypes.Intersect(limitersForSelectedItem).ToList();
            }

            
            //^ We do this once, rather than for each item in the options factory using the meta-data filter provided by
            // MEF, this is because the meta data filter will be evaluated once per item in the options factory per call
            // to create an export
            var resolvedLimiters = _limiterFactories
                                     .Where(i => limiterTypes.Contains(i.Metadata.Type))
                                     .OrderBy(o => o.Metadata.DisplayOrder);

            // One export per matching factory, ordered by DisplayOrder. They are kept so the next
            // crossover load can dispose them.
            _currentlimiterExports = resolvedLimiters.Select(i => i.CreateExport()).ToList();
            _currentlimiterExports.ForEach(p => p.Value.Init(selection.Select(i => i.Item2)));


            // Curves and ChartStyle have plain setters, so the change notifications are raised by
            // hand after the new values are assigned.
            Curves = new ObservableCollection<ResponseCurveBase>(_xOverArtefacts.Curves);
            ChartStyle = _xOverArtefacts.ChartStyle;
            RaisePropertyChanged( "ChartStyle" );
            RaisePropertyChanged( "Curves" );

            var pointsToDivide = new List<object>();
            pointsToDivide.AddRange(_xOverArtefacts.Points);
            pointsToDivide.AddRange(_currentlimiterExports.Select(p=>p.Value));

            // Puts a separator between each pair of neighbouring items: [a, b, c] becomes [a, sep,
            // b, sep, c]. First requires at least one crossover point or limiter.
            var dividedPoints = new List<object>{pointsToDivide.First()};
            pointsToDivide.RemoveAt(0);
            while(pointsToDivide.Any())
            {
                dividedPoints.Add(new AccentedSeparatorViewModel());
                dividedPoints.Add(pointsToDivide.First());
                pointsToDivide.RemoveAt(0);
            }

            Points.AddRange(dividedPoints);
            _busyIndicator.ViewReady(this);
        }

        private async Task Default_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Only a graph-mode change reloads, and only when a selection is held.
            if (e.PropertyName == "MultiOutputChannelGraphMode")
                switch (Properties.Settings.Default.MultiOutputChannelGraphMode)
                {
                    case MultipleOutputChannelSelectedGraphType.Eq:
                        if (_selection != null)
                            await LoadEq(_selection);
                    break;
                    case MultipleOutputChannelSelectedGraphType.Xover:
                        if (_selection != null)
                            await LoadXover(_selection);
                    break;
                    default:
                        throw new NotImplementedException();
                }
        }

        /// <summary>
        /// Mixes parameter view models, limiter features and separators.
        /// </summary>
        public ObservableCollection<object> Points { get; }

        public ChartStyleInfo ChartStyle { get; set; }

        public DelegateCommand StopCommand { get; }

        public DelegateCommand StartCommand { get; }

        public ObservableCollection<ResponseCurveBase> Curves { get; set; }

        /// <summary>
        /// Setting a different value publishes it through RelativeModeEnabled; setting the same
        /// value publishes nothing.
        /// </summary>
        public bool IsRelativeMode
        {
            get => _isRelativeMode;
            // The channels on the canvas follow: in relative mode a gain change moves every selected gain.
            set { if (SetProperty( ref _isRelativeMode, value )) _eva.GetEvent<RelativeModeEnabled>().Publish(value); }
        }
        private bool _isRelativeMode;

        public bool IsShowPoints
        {
            get => _isShowPoints;
            set => SetProperty( ref _isShowPoints, value );
        }
        /// <summary>
        /// Starts true.
        /// </summary>
        private bool _isShowPoints = true;

        private async Task LoadEq(IEnumerable<Tuple<DriveModule, IOutputDspModel>> selection)
        {
            // The try/finally makes sure ViewReady follows ViewBusy even if building or
            // initialising fails.
            _busyIndicator.ViewBusy(this);
            try
            {

            if (_eqArtefacts is null)
            {
                // EQ artefacts are built from the first selected channel's model on first use
                // only; later selections reuse them.
                var firstOutputdsp = selection.First().Item2;
                using(var preparedArtefactsProvider = _eqArtefactsProvider.CreateExport())
                {
                    _eqArtefacts = preparedArtefactsProvider.Value.Create(firstOutputdsp);
                }
            }

            Points.Clear();

            // The shelf parameter view models take the whole selection at once.
            _eqArtefacts.LowShelfParams.Init(selection);
            _eqArtefacts.HighShelfParams.Init(selection);

            // One list per bell index, each getting one entry per channel in selection order; two
            // channels and three bell ends give three lists of two entries.
            var bells = new Dictionary<int, List<OutputBellParamsValues>>();
            var bellEndCount = _eqArtefacts.BellEndParamsViewModels.Count;
            for (var i = 0; i < bellEndCount; i++)
            {
                bells.Add(i, new List<OutputBellParamsValues>());
            }

            foreach(var channel in selection)
            {
                var allParams = channel.Item2.EqCurveParameters.OfType<BellEqParameters>().ToList();

                for (var i = 0; i < bellEndCount; i++)
                {
                    // Each channel must have a BellEqParameters item for every index from zero to
                    // bellEndCount minus one, otherwise First throws.
                    var parameters = allParams.First(p => p.Index == i);
                    // Pulls each hide flag and value out of that bell's values by type.
                    var picker = new EntityPickerProvider(parameters.Values);
                    
                    var bellEnds = new OutputBellParamsValues
                    {
                        FrequencyHide = picker.FetchOne<BellHideFrequency>(),
                        Frequency = picker.FetchOne<BellFrequencyOutput>(),
                        GainHide = picker.FetchOne<BellHideGain>(),
                        Gain = picker.FetchOne<BellGainOutput>(),
                        WidthHide = picker.FetchOne<BellHideWidth>(),
                        Width = picker.FetchOne<BellWidthOutput>()
                    };
                bells[i].Add(bellEnds);
                }
            }

            foreach(var bellEndParams in bells)
            {
                // Each bell view model gets its index together with the values of every selected
                // channel.
                _eqArtefacts.BellEndParamsViewModels[bellEndParams.Key].Init(bellEndParams);
            }

            ChartStyle = _eqArtefacts.ChartStyle;
            RaisePropertyChanged( "ChartStyle" );
            // Points was cleared above, so after this it holds only the EQ points.
            Points.AddRange(_eqArtefacts.Points);
            Curves = new ObservableCollection<ResponseCurveBase>(_eqArtefacts.Curves);
            RaisePropertyChanged( "Curves" );
            }
            finally
            {
                _busyIndicator.ViewReady(this);
            }
        }

        private readonly CrossViewModelReadyBusyObserver _busyIndicator;
        private readonly IEventAggregator _eva;
        private readonly SharedCurveGraphingConfiguration _graphingConfig;
        /// <summary>
        /// The last multi-channel selection, used to reload when the graph mode changes; null after
        /// a clear.
        /// </summary>
        private IEnumerable<Tuple<DriveModule, IOutputDspModel>> _selection;

        /// <summary>
        /// Cached artefact sets, null until the first load in each mode.
        /// </summary>
        private BuildMultiSelectEqArtifactsProvider.Result _eqArtefacts;
        private BuildMultiSelectXoverArtifactsProvider.Result _xOverArtefacts;
        private readonly IEnumerable<ExportFactory<IMultipleOutputDeviceLimiterFeature, IExportDeviceLimiterFeatureMetadata>> _limiterFactories;
        private readonly ExportFactory<BuildMultiSelectEqArtifactsProvider> _eqArtefactsProvider;
        private readonly ExportFactory<BuildMultiSelectXoverArtifactsProvider> _xoverArtefactsProvider;
        /// <summary>
        /// Lifetimes of the limiter exports now shown in Points.
        /// </summary>
        private List<ExportLifetimeContext<IMultipleOutputDeviceLimiterFeature>> _currentlimiterExports;
        private readonly CurrentSelection<IOutputDspModel> _currentSelection;
    }
}
