/*
 * Creates a ProtectionLimitingLogObserver for a channel's AmpProtectLog. Create builds a private
 * converter, a point list over the reversed time series and a parameter provider. It puts them
 * into the observer, fills it once from the log's current state, then hooks it to the log's
 * PropertyChanged for later updates.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LiveCharts;
using LiveCharts.Defaults;
using Daltetia.Data;

namespace Daltetia.Device.Logs.Providers
{
    [Export("protection.limiting.log.provider", typeof(IEntityLogDependencyFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ProtectionLimitingLogObserverFactory : IEntityLogDependencyFactory
    {
        private readonly IChartTimeSeriesFactory _timeSeriesprovider;
        private readonly ExportFactory<IGarsanixValueToDoubleConverter> _converterFactory;
        private readonly ExportFactory<IBlobArrayToParameterArrayProvider> _blob2ParamsFactory;

        [ImportingConstructor]
        public ProtectionLimitingLogObserverFactory(
            IChartTimeSeriesFactory timeSeriesProvider,
            [Import("bar.level.converter")] ExportFactory<IGarsanixValueToDoubleConverter> converterFactory,
            ExportFactory<IBlobArrayToParameterArrayProvider> blob2ParamsFactory)
        {
            _timeSeriesprovider = timeSeriesProvider;
            _converterFactory = converterFactory;
            _blob2ParamsFactory = blob2ParamsFactory;
        }

        public ILogEntityDependency Create(IOutputDspModel channel)
        {
            // This needs at least one AmpProtectLog among the channel's values, or First throws.
            var source = channel.Values.OfType<AmpProtectLog>().First();
            var converter = _converterFactory.CreateExport();
            // This range runs from -8000 up to 0, so every value inside it is zero or negative.
            converter.Value.GarsanixMin = -8000;
            converter.Value.GarsanixMax = 0;
            // Each Create call builds a fresh, reversed series, so observers never share a point
            // list.
            var chart = _timeSeriesprovider.Create().Reverse();
            var values = new ChartValues<ObservablePoint>(chart.Select(i => new ObservablePoint(i.Index, double.NaN)));
            var dependency = new ProtectionLimitingLogObserver()
            {
                Blob2ParamsExport = _blob2ParamsFactory.CreateExport(),
                Values = values,
                _logSource = source,
                ConverterExport = converter,
                MarkerPoints = new List<int>()
            };
            dependency.Log_PropertyChanged(null, null);
            // The handler stays subscribed to the log, which therefore keeps a reference to this
            // observer.
            source.PropertyChanged += dependency.Log_PropertyChanged;
            return dependency;
        }
    }
}
