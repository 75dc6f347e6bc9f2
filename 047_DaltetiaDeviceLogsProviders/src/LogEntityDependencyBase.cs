using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using LiveCharts;
using LiveCharts.Defaults;
using Daltetia.Data;

namespace Daltetia.Device.Logs.Providers
{
    /// <summary>
    /// Decodes a log entity's blob into chart points on every change of the log. The converter
    /// gives each value as a fraction of its raw range, which is scaled onto MinValue..MaxValue.
    /// </summary>
    internal abstract class LogEntityDependencyBase<TLog> : ILogEntityDependency where TLog : EntityBase
    {
        /// <summary>
        /// A blob byte of this value marks a time slot that holds no valid reading.
        /// </summary>
        private const int InvalidSlotMarker = 128;

        internal TLog _logSource;

        public ExportLifetimeContext<IBlobArrayToParameterArrayProvider> Blob2ParamsExport { get; set; }

        public ExportLifetimeContext<IGarsanixValueToDoubleConverter> ConverterExport { get; set; }

        public ChartValues<ObservablePoint> Values { get; set; }

        public List<int> MarkerPoints { get; set; }

        public EntityBase LogSource => _logSource;

        public abstract double MinValue { get; }

        public abstract double MaxValue { get; }

        IChartValues ILogEntityDependency.Values => Values;

        IReadOnlyList<int> ILogEntityDependency.MarkerPoints => MarkerPoints;

        /// <summary>
        /// The log's current raw content.
        /// </summary>
        protected abstract byte[] Blob { get; }

        internal void Log_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every slot is cleared first, so slots a shorter log no longer covers show as gaps.
            MarkerPoints.Clear();
            foreach (var point in Values)
            {
                point.Y = double.NaN;
            }

            var blob = Blob;
            if (blob == null)
            {
                return;
            }

            // Indexes past the time series are dropped rather than growing the chart.
            Blob2ParamsExport.Value.Parse((byte[])blob.Clone(), InvalidSlotMarker, ConverterExport.Value, count => { },
                (index, fraction) =>
                {
                    if (index < Values.Count)
                    {
                        Values[index].Y = MinValue + fraction * (MaxValue - MinValue);
                    }
                },
                index =>
                {
                    if (index < Values.Count)
                    {
                        MarkerPoints.Add(index);
                    }
                });
        }

        public void Dispose()
        {
            _logSource.PropertyChanged -= Log_PropertyChanged;
            Blob2ParamsExport.Dispose();
            ConverterExport.Dispose();
        }
    }
}
