/*
 * Creates a DriverImpedanceLogObserver bound to the channel's DriverImpedanceLog, in the same
 * steps as the other log observer factories. Its converter bounds run from -1204 to 5204. The
 * container shares one factory, but each Create call gets its own converter, parameter provider,
 * point list and marker list.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LiveCharts;
using LiveCharts.Defaults;
using Daltetia.Data;

namespace Daltetia.Device.Logs.Providers
{
    [Export("driver.impedance.log.provider", typeof(IEntityLogDependencyFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DriverImpedanceLogObserverFactory : IEntityLogDependencyFactory
    {
        private readonly IChartTimeSeriesFactory _timeSeriesprovider;
        private readonly ExportFactory<IGarsanixValueToDoubleConverter> _converterFactory;
        private readonly ExportFactory<IBlobArrayToParameterArrayProvider> _blob2Params;

        [ImportingConstructor]
        public DriverImpedanceLogObserverFactory(
            IChartTimeSeriesFactory timeSeriesProvider,
            [Import("bar.level.converter")] ExportFactory<IGarsanixValueToDoubleConverter> converterFactory, ExportFactory<IBlobArrayToParameterArrayProvider> blob2Params)
        {
            _blob2Params = blob2Params;
            _timeSeriesprovider = timeSeriesProvider;
            _converterFactory = converterFactory;
        }

        public ILogEntityDependency Create(IOutputDspModel channel)
        {
            // If the channel has no DriverImpedanceLog, First throws InvalidOperationException.
            var source = channel.Values.OfType<DriverImpedanceLog>().First();
            var converter = _converterFactory.CreateExport();
            // These bounds are set on this call's own converter instance, so other observers keep
            // their own ranges.
            converter.Value.GarsanixMin = -1204;
            converter.Value.GarsanixMax = 5204;
            var chart = _timeSeriesprovider.Create().Reverse();
            // There is one point per time series item, in reversed order. X is the item's Index
            // and Y starts as NaN until the observer writes values.
            var values = new ChartValues<ObservablePoint>(chart.Select(i => new ObservablePoint(i.Index, double.NaN)));
            var dependency = new DriverImpedanceLogObserver()
            {
                Blob2ParamsExport = _blob2Params.CreateExport(),
                Values = values,
                _logSource = source,
                ConverterExport = converter,
                MarkerPoints = new List<int>()
            };
            // The initial call passes null sender and args. The subscription comes after it, so
            // later log changes drive the same handler.
            dependency.Log_PropertyChanged(null, null);
            source.PropertyChanged += dependency.Log_PropertyChanged;
            return dependency;
        }
    }
}
