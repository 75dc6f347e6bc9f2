/*
 * Builds, for one output channel, a chart dependency that follows the channel's AmpCurrentLog.
 * Create takes the log and makes a new converter export with fixed bounds. It seeds a point list
 * from the reversed time series, fills the dependency, runs its change handler once and only then
 * subscribes it to the log's PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LiveCharts;
using LiveCharts.Defaults;
using Daltetia.Data;

namespace Daltetia.Device.Logs.Providers
{
    [Export("driver.current.log.provider", typeof(IEntityLogDependencyFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DriverCurrentLogObserverFactory : IEntityLogDependencyFactory
    {
        private readonly IChartTimeSeriesFactory _timeSeriesprovider;
        private readonly ExportFactory<IGarsanixValueToDoubleConverter> _converterFactory;
        private readonly ExportFactory<IBlobArrayToParameterArrayProvider> _blob2ParamsFactory;

        [ImportingConstructor]
        public DriverCurrentLogObserverFactory(
            IChartTimeSeriesFactory timeSeriesProvider,
            [Import("bar.level.converter")] ExportFactory<IGarsanixValueToDoubleConverter> converterFactory,
            ExportFactory<IBlobArrayToParameterArrayProvider> blob2ParamsFactory)
        {
            _blob2ParamsFactory = blob2ParamsFactory;
            _timeSeriesprovider = timeSeriesProvider;
            _converterFactory = converterFactory;
        }

        public ILogEntityDependency Create(IOutputDspModel channel)
        {
            // First throws if the channel holds no AmpCurrentLog, and only the first match is
            // used.
            var source = channel.Values.OfType<AmpCurrentLog>().First();
            // CreateExport gives a new converter on each call, so the bounds set below belong to
            // this dependency alone, even though this factory is shared.
            var converter = _converterFactory.CreateExport();
            converter.Value.GarsanixMin = 0;
            converter.Value.GarsanixMax = 10000;
            var chart = _timeSeriesprovider.Create().Reverse();
            var values = new ChartValues<ObservablePoint>(chart.Select(i => new ObservablePoint(i.Index, double.NaN)));
            var dependency = new DriverCurrentLogDependency
            {
                Blob2Params = _blob2ParamsFactory.CreateExport(), Values = values, _logSource = source, ConverterExport = converter,
                MarkerPoints = new List<int>()
            };
            // The handler runs once so the dependency reflects the log's present state before any
            // change event arrives.
            dependency.Log_PropertyChanged(null, null);
            source.PropertyChanged += dependency.Log_PropertyChanged;
            return dependency;
        }
    }
}
