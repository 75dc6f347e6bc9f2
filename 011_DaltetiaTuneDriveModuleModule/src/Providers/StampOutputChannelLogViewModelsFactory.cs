/*
 * Builds the log view models for a drive module's output channels, and is exported through MEF as
 * one shared IOutputChannelLogViewModelsFactory whose metadata names beacon type 1, firmware 10.8
 * and the listed models. A module with one output is passed to the per-channel overload, which
 * returns a logs view model and an events view model built from three amplifier counters. A module
 * with several outputs gets one multi-channel view model that holds a logs view model per channel
 * and listens to the module's route add and remove events. On virtual devices a mock log data
 * updater is run over each channel's values first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LiveCharts;
using LiveCharts.Wpf;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Device.Logs;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    [Export(typeof(IOutputChannelLogViewModelsFactory))]
    [OutputChannelLogViewModelFactoryMetadata(
        beaconType: 1,
        firmwareVersionMajor: 10,
        supportedModelTypes: new[]
        {
            // TD*/TF* are not declared in SupportedModelTypes; the Stamp-architecture models stand in.
            SupportedModelTypes.Stamp44M, SupportedModelTypes.Stamp44CF, SupportedModelTypes.Stamp44C, SupportedModelTypes.Stamp44MF,
            SupportedModelTypes.MAStamp44MF_IK42, SupportedModelTypes.MAStamp44MF_IK41, SupportedModelTypes.Stamp88C, SupportedModelTypes.Stamp48M,
            SupportedModelTypes.Stamp48MII, SupportedModelTypes.MAStamp48MII, SupportedModelTypes.Stamp88CII, SupportedModelTypes.Stamp48MIIFIRDemo
        },
        firmwareVersionMinor: 8)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class StampOutputChannelLogViewModelsFactory : IOutputChannelLogViewModelsFactory
    {
        // Fills in the dependencies, series, both axis collections and meter items for one channel
        // through out parameters.
        readonly GraphElementsFactoryProvider _graphElementsFactory;
        // A new export is created for every channel, and the export itself, not just its value, is
        // handed to the logs view model.
        readonly ExportFactory<IOutputChannelTitleObserver> _titleObserverFactory;
        readonly ExportFactory<DriveModuleMultiChannelLogsViewModel> _multiLogsVmFactory;
        // Each events view model receives its own new formatter export.
        readonly ExportFactory<ITimeSpanFormatterProvider> _naturalShortFormformatterFactory;
        readonly IEventAggregator _eva;
        readonly ComponentNameResolverProvider _componentNameResolverProvider;

        // The two named imports choose exports by contract name instead of by type alone.
        [ImportingConstructor]
        public StampOutputChannelLogViewModelsFactory(
            GraphElementsFactoryProvider graphElementsFactory,
            ComponentNameResolverProvider componentNameResolverProvider,
            IEventAggregator eva,
            ExportFactory<DriveModuleMultiChannelLogsViewModel> multiLogsVmFactory,
            [Import("output.channel.button.title.observer.1")] ExportFactory<IOutputChannelTitleObserver> titleObserverFactory,
            [Import("natural.short.form.timespan.formatter")] ExportFactory<ITimeSpanFormatterProvider> naturalShortFormformatterFactory)
        {
            _multiLogsVmFactory = multiLogsVmFactory;
            _graphElementsFactory = graphElementsFactory;
            _titleObserverFactory = titleObserverFactory;
            _eva = eva;
            _componentNameResolverProvider = componentNameResolverProvider;
            _naturalShortFormformatterFactory = naturalShortFormformatterFactory;
        }
        // With no outputs this throws ArgumentException. With exactly one output it returns the
        // two view models of the channel overload. With, say, three outputs it returns a single
        // multi-channel view model whose Logs holds three entries and no events view models.
        public IEnumerable<BindableBase> Create(DriveModule module)
        {
            if (!module.Outputs.Any())
            {
                throw new ArgumentException();
            }

            if (module.Outputs.Count() == 1)
            {
                return Create(module.Outputs.First());
            }

            // The virtual check uses the module's source device once for all channels, while the
            // channel overload checks each channel's own device.
            var isVirtual = (module.SourceDevice is IVirtualDevice);

            var vmExport = _multiLogsVmFactory.CreateExport();
            var vm = vmExport.Value;
            // The module is set before the handlers are attached, and the handlers are attached
            // through the same field.
            vm._module = module;
            vm._module.RouteAdded += vm.Module_RouteAdded;
            vm._module.RouteRemoved += vm.Module_RouteRemoved;

            foreach (var channel in module.Outputs)
            {
                if (isVirtual)
                {
                    // This picker exists only for the mock update, because the counters are not
                    // read on the multi-channel path.
                    var dataProvider = new EntityPickerProvider(channel.Values);
                    new MockLogDataUpdaterProvider().Update(dataProvider);
                }

                // Create an instance of title observer for the output channel.
                var titleObserverExport = _titleObserverFactory.CreateExport();
                var titleObserver = titleObserverExport.Value;
                titleObserver.Observe(channel, _componentNameResolverProvider);

                // The meter items are produced here but not used on this path.
                _graphElementsFactory.Create(channel,
                    out List<ILogEntityDependency> dependencies,
                    out SeriesCollection series,
                    out AxesCollection verticalAxes,
                    out AxesCollection horizontalAxes,
                    out IEnumerable<ITimeSeriesItem> meterItems);

                vm.Logs.Add(new StampOutputChannelLogsViewModel(
                    channel,
                    dependencies,
                    series,
                    verticalAxes,
                    horizontalAxes,
                    titleObserverExport,
	                _eva));

            }

            // The caller gets a one-element sequence, so both paths return
            // IEnumerable<BindableBase>.
            return new[] { vm };
        }

        public IEnumerable<BindableBase> Create(IOutputDspModel channel)
        {
            // A null channel throws ArgumentNullException before any export is created.
            if (channel == null)
            {
                throw new ArgumentNullException();
            }

            // The same picker serves the mock update and the later counter fetches, so on a
            // virtual device the counters are read after the update has run.
            var dataProvider = new EntityPickerProvider(channel.Values);

            if (channel.Device is IVirtualDevice)
            {
                new MockLogDataUpdaterProvider().Update(dataProvider);
            }

            _graphElementsFactory.Create(channel,
                out List<ILogEntityDependency> dependencies,
                out SeriesCollection series,
                out AxesCollection verticalAxes,
                out AxesCollection horizontalAxes,
                out IEnumerable<ITimeSeriesItem> meterItems);

            var titleObserverExport = _titleObserverFactory.CreateExport();
            var titleObserver = titleObserverExport.Value;
            titleObserver.Observe(channel, _componentNameResolverProvider);

           var stampLogsViewModel = new StampOutputChannelLogsViewModel(
               channel,
               dependencies,
               series,
               verticalAxes,
               horizontalAxes,
               titleObserverExport,
                _eva);

            // The logs view model comes first and the events view model second. Both share the
            // same dependencies list.
            return new BindableBase[]
            {
                stampLogsViewModel,
                new StampOutputChannelLogEventsViewModel(
                    channel,
                    dependencies,
                    meterItems,
                    dataProvider.FetchOne<AmpVhfShutdownCounter>(),
                    dataProvider.FetchOne<AmpOvercurrentCounter>(),
                    dataProvider.FetchOne<AmpDcFaultCounter>(),
                    _naturalShortFormformatterFactory.CreateExport())
            };
        }
    }
}
