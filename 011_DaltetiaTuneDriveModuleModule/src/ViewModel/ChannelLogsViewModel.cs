/*
 * Keeps one shared list of log view models for the selected drive module or output channel, plus a
 * toolbar of chart controller buttons. Selection events from the aggregator run on the UI thread.
 * Each selection handler first passes the shared CurrentSelectedObject check. It then calls
 * ShowAll for a module or Load for an output channel. Both pick a factory by the device's
 * interface number and model, swap Features, and rebuild the toolbar from the resulting chart
 * series. Clear events only reset the selection object, and the busy observer brackets each swap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.TuneDriveModule.Module.Providers;
using Daltetia.Data;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Shared creation policy gives every importer the same instance, so Features and the toolbar
    /// exist once per container.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ChannelLogsViewModel : BindableBase
    {
        /// <summary>
        /// Candidate factories whose metadata holds an inclusive interface-number range and a model
        /// list; ShowAll and Load use the first candidate that matches.
        /// </summary>
        private readonly IEnumerable<Lazy<IOutputChannelLogViewModelsFactory, IOutputChannelLogViewModelsFactoryMetadata>> _factory;
        private readonly DeviceLogChartControllerCollection _controllerToolbar;
        private readonly ExportFactory<DeviceLogChartControllerViewModel> _logButtsFactory;
        private readonly CurrentSelectedObject _currentSelection;
        /// <summary>
        /// Lifetime contexts of the toolbar buttons now shown; they are disposed and replaced on
        /// each rebuild so the previous selection's button parts are released.
        /// </summary>
        private List<ExportLifetimeContext<DeviceLogChartControllerViewModel>> _exports;
        private CrossViewModelReadyBusyObserver _busyIndicator;

        [ImportingConstructor]
        public ChannelLogsViewModel(IEventAggregator eva,
                                    CrossViewModelReadyBusyObserver busyIndicator,
                                    [ImportMany]IEnumerable<Lazy<IOutputChannelLogViewModelsFactory,
                                    IOutputChannelLogViewModelsFactoryMetadata>> factory,
                                    DeviceLogChartControllerCollection controllerToolbar,
                                    ExportFactory<DeviceLogChartControllerViewModel> logButtsFactory)
        {
            _logButtsFactory = logButtsFactory;
            _controllerToolbar = controllerToolbar;
            _factory = factory;
            _currentSelection = new CurrentSelectedObject();
            _exports = new List<ExportLifetimeContext<DeviceLogChartControllerViewModel>>();

            _busyIndicator = busyIndicator;
            // Registration comes before any ViewBusy or ViewReady call that ShowAll or Load makes
            // on this observer.
            busyIndicator.Register(this);

            _features = new ObservableCollection<BindableBase>();
            // Lets WPF bindings use the collection from other threads with the collection itself
            // as lock; ShowAll and Load take that same lock while swapping items.
            BindingOperations.EnableCollectionSynchronization(_features, _features);
            eva.GetEvent<ShowAllChannelsEvent>()
                .Subscribe(m =>
                {
                    // A handler rebuilds only when CompareExchange on the shared selection returns
                    // true; every selection event below follows this pattern.
                    if (_currentSelection.CompareExchange(m))
                        ShowAll(m);
                }, ThreadOption.UIThread);
            eva.GetEvent<InputChannelSelectedEvent>()
                .Subscribe(c =>
                {
                    if (_currentSelection.CompareExchange(c.Module))
                        ShowAll(c.Module);
                }, ThreadOption.UIThread);

            eva.GetEvent<OutputChannelSelectedEvent>()
                .Subscribe(c =>
                {
                    if (_currentSelection.CompareExchange(c.Channel))
                        Load(c.Channel);
                }, ThreadOption.UIThread);

            eva.GetEvent<Events.ChannelStripShowInputEqEvent>()
                .Subscribe(m =>
                {
                    if (_currentSelection.CompareExchange(m))
                        ShowAll(m);
                }, ThreadOption.UIThread);
            eva.GetEvent<Events.ChannelStripShowAllXoverCurvesEvent>()
                .Subscribe(m =>
                {
                    if (_currentSelection.CompareExchange(m))
                        ShowAll(m);
                }, ThreadOption.UIThread);

            eva.GetEvent<Events.ChannelStripShowOutputEqEvent>()
                .Subscribe(c =>
                {
                    if (_currentSelection.CompareExchange(c))
                        Load(c);
                }, ThreadOption.UIThread);
            eva.GetEvent<Events.ChannelStripShowOutputXoverEvent>()
                .Subscribe(c =>
                {
                    if (_currentSelection.CompareExchange(c))
                        Load(c);
                }, ThreadOption.UIThread);

            eva.GetEvent<Events.ChannelStripShowAllLogsEvent>()
                .Subscribe(m =>
                {
                    if (_currentSelection.CompareExchange(m))
                        ShowAll(m);
                }, ThreadOption.UIThread);
            eva.GetEvent<Events.ChannelStripShowLogsEvent>()
                .Subscribe(c =>
                {
                    if (_currentSelection.CompareExchange(c))
                        Load(c);
                }, ThreadOption.UIThread);

            // These events call Clear on the same selection object that every CompareExchange
            // check uses; Features and the toolbar are left as they are.
            eva.GetEvent<NoDriveModuleSelectionEvent>()
               .Subscribe(() => { _currentSelection.Clear(); }, ThreadOption.UIThread);
            eva.GetEvent<MultipleDevicesSelectedEvent>()
                .Subscribe(p => { _currentSelection.Clear(); }, ThreadOption.UIThread);
            eva.GetEvent<MultiOutputChannelsSelectedEvent>()
                .Subscribe(p => { _currentSelection.Clear(); }, ThreadOption.UIThread);
            eva.GetEvent<MultiInputChannelsSelectedEvent>()
                .Subscribe(p => { _currentSelection.Clear(); }, ThreadOption.UIThread);
        }

        private void ShowAll(DriveModule model)
        {
            _busyIndicator.ViewBusy(this);
            var winChannelInfo = model.SourceDevice.DeviceInfo;

            var selectedInterfaceVersion = winChannelInfo.InterfaceNo;
            var selectedModelType = (Host.Infrastructure.IoC.SupportedModelTypes)winChannelInfo.ModelNo;

            // Takes the first factory whose inclusive range holds the interface number and whose
            // model list has the model, e.g. InterfaceNo 4 matches Min 3 Max 5 but not Min 5 Max
            // 6; First throws InvalidOperationException when none matches.
            var f = _factory.First((i) => selectedInterfaceVersion >= i.Metadata.MinInterfaceNo &&
                                         selectedInterfaceVersion <= i.Metadata.MaxInterfaceNo &&
                                         i.Metadata.SupportedModels.Contains(selectedModelType));


            var collection = f.Value.Create(model);
            lock (_features)
            {
                // Disposable items are copied before Clear empties the collection and are disposed
                // only once removed from it.
                var toClean = _features.OfType<IDisposable>().ToList();
                _features.Clear();
                toClean.ForEach(vm => vm.Dispose());
                _features.AddRange(collection);
            }
            _busyIndicator.ViewReady(this);
            // Only the first DriveModuleMultiChannelLogsViewModel, if any, feeds the toolbar; old
            // buttons and exports are released even when there is none.
            var pairControl = collection.OfType<DriveModuleMultiChannelLogsViewModel>().FirstOrDefault();
            _exports.ForEach(i => i.Dispose());
            _exports.Clear();
            _controllerToolbar.Clear();

        
            if (pairControl != null)
            {
                var series = new List<LiveCharts.Geared.GLineSeries>();
                pairControl.Logs.ToList().ForEach(l => series.AddRange(l.Graphs.OfType<LiveCharts.Geared.GLineSeries>()));
                // Series from all logs are grouped by runtime type, stroke and title, so two logs
                // each holding a red series titled Temp yield one button.
                series.GroupBy(i => new { Type = i.GetType(), i.Stroke, i.Title })
                    .ToList()
                    .ForEach(i =>
                    {
                        var export = _logButtsFactory.CreateExport();
                        _exports.Add(export);
                        var viewModel = export.Value;
                        viewModel.Colour = i.Key.Stroke;
                        viewModel.Title = i.Key.Title;
                        _controllerToolbar.Add(viewModel);
                    });
            }
        }

        private void Load(IOutputDspModel model)
        {
            _busyIndicator.ViewBusy(this);
            // The channel's Device is cast to IO.IDevice to reach its DeviceInfo; the factory
            // lookup then follows the same rule as ShowAll.
            var winChannelInfo = ((IO.IDevice)model.Device).DeviceInfo;

            var selectedInterfaceVersion = winChannelInfo.InterfaceNo;
            var selectedModelType = (Host.Infrastructure.IoC.SupportedModelTypes)winChannelInfo.ModelNo;

            var f = _factory.First((i) => selectedInterfaceVersion >= i.Metadata.MinInterfaceNo &&
                                         selectedInterfaceVersion <= i.Metadata.MaxInterfaceNo &&
                                         i.Metadata.SupportedModels.Contains(selectedModelType));


            var collection = f.Value.Create(model);
            lock (_features)
            {
                var toClean = _features.OfType<IDisposable>().ToList();
                _features.Clear();
                toClean.ForEach(vm => vm.Dispose());
                _features.AddRange(collection);
            }
            _busyIndicator.ViewReady(this);
            _controllerToolbar.Clear();
            // Buttons come from the first StampOutputChannelLogsViewModel; with none, or with null
            // Graphs, the toolbar stays empty after being cleared.
            var chartControl = collection.OfType<StampOutputChannelLogsViewModel>().FirstOrDefault();
            _exports.ForEach(i => i.Dispose());
            _exports.Clear();
            if (chartControl != null && chartControl.Graphs != null)
            {
                chartControl.Graphs.ToList()
                                    .ForEach(i =>
                                    {
                                        var export = _logButtsFactory.CreateExport();
                                        _exports.Add(export);
                                        var viewModel = export.Value;
                                        // Each graph must be a GLineSeries for its Stroke to be
                                        // read; graphs are not grouped here, so every graph gets
                                        // its own button.
                                        viewModel.Colour = ((LiveCharts.Geared.GLineSeries)i).Stroke;
                                        viewModel.Title = i.Title;
                                        _controllerToolbar.Add(viewModel);
                                    });
            }
        }

        /// <summary>
        /// Assigned only in the constructor; later changes swap items under the collection's own
        /// lock.
        /// </summary>
        private ObservableCollection<BindableBase> _features;
        public ObservableCollection<BindableBase> Features
        {
            get { return _features;}
        }
    }
}
