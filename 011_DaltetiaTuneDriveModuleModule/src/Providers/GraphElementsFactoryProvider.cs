/*
 * Builds the chart pieces for a DSP output channel's log view. There are three line series, each
 * with a matching y axis, for driver current, driver impedance and protection limiting, plus a
 * single time x axis. Each quantity comes from its own named log-dependency factory.
 * CreateChartElements colours and ranges an axis from the dependency and binds the series to the
 * dependency's values. Create hands the dependencies back to the caller, and it places series and
 * y axes in the same order because each series is tied to its axis by index.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LiveCharts;
using LiveCharts.Wpf;
using Daltetia.Data;
using Daltetia.Device.Logs;
using Daltetia.Host.Infrastructure;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GraphElementsFactoryProvider
    {
        #region Constructors

        [ImportingConstructor]
        public GraphElementsFactoryProvider([Import("driver.current.log.provider")] IEntityLogDependencyFactory driverCurrentDependencyFactory,
            [Import("driver.impedance.log.provider")] IEntityLogDependencyFactory driverImpedanceDependencyFactory,
            [Import("protection.limiting.log.provider")]IEntityLogDependencyFactory protectionLimitingDependencyFactory,
            [Import("shortform.timespan.formatter")]ExportFactory<ITimeSpanFormatterProvider> shortFormFormatterFactory,
            IChartTimeSeriesFactory seriesFactory,
            ILogColorsProvider logColors)
        {
            _driverCurrentDependencyFactory = driverCurrentDependencyFactory;
            _driverImpedanceDependencyFactory = driverImpedanceDependencyFactory;
            _protectionLimitingDependencyFactory = protectionLimitingDependencyFactory;
            _seriesFactory = seriesFactory;
            _logColors = logColors;

            _shortFormFormatterFactory = shortFormFormatterFactory;
        }

        #endregion

        #region Privates

        /// <summary>
        /// The create delegate lets each quantity supply its own series subclass; that subclass's
        /// constructor sets the title the axis copies.
        /// </summary>
        private System.Tuple<Axis, LiveCharts.Geared.GLineSeries> CreateChartElements(ILogEntityDependency dependency,
                                                                    System.Func<LiveCharts.Geared.GLineSeries> create)
        {
            var colorInfo = _logColors.Fetch(dependency.LogSource);

            var series = create();

            // Labels show one decimal place, so 3.14159 is drawn as "3.1", and the axis title is
            // taken from the series subclass's title.
            var yAxe = new Axis()
            {
                LabelFormatter = v => v.ToString("N1"),
                Foreground = colorInfo.LineColor,
                Title = series.Title,
                Position = AxisPosition.RightTop,
            };

            // Turns off this axis's separator lines and fixes its range to the dependency's
            // minimum and maximum instead of letting it auto-scale.
            yAxe.Separator.IsEnabled = false;
            yAxe.MinValue = dependency.MinValue;
            yAxe.MaxValue = dependency.MaxValue;

            series.Values = dependency.Values;
            // The stroke reuses the axis foreground, so each line has the same colour as its own
            // axis labels.
            series.Stroke = yAxe.Foreground;
            series.Title = yAxe.Title;
            series.Fill = colorInfo.FillColor;

            return new System.Tuple<Axis, LiveCharts.Geared.GLineSeries>(yAxe, series);
        }

        #endregion

        #region Publics

        public void Create(IOutputDspModel channel,
                           out List<ILogEntityDependency> dependencies,
                           out SeriesCollection linesSeries,
                           out AxesCollection xAxes,
                           out AxesCollection yAxes,
                           out IEnumerable<ITimeSeriesItem> timeSeries)
        {
            var driverCurrentDependency = _driverCurrentDependencyFactory.Create(channel);
            var driverImpedanceDependency = _driverImpedanceDependencyFactory.Create(channel);
            var protectionLimitingDependency = _protectionLimitingDependencyFactory.Create(channel);

            dependencies = new List<ILogEntityDependency>() { driverCurrentDependency, driverImpedanceDependency, protectionLimitingDependency };

            // These are created in a different order from the one used in the collections; only
            // the collection order below decides the axis indices.
            var protectionLimitingCharting = CreateChartElements(protectionLimitingDependency, () => new ProtectionLimitingLineSeries());
            var driverCurrentCharting = CreateChartElements(driverCurrentDependency, () => new CurrentLineSeries());
            var driverImpedanceCharting = CreateChartElements(driverImpedanceDependency, () => new ImpedanceLineSeries());

            linesSeries = new SeriesCollection
             {
                  driverCurrentCharting.Item2,
                  driverImpedanceCharting.Item2,
                  protectionLimitingCharting.Item2
             };

            yAxes = new AxesCollection()
            {
                 driverCurrentCharting.Item1,
                 driverImpedanceCharting.Item1,
                 protectionLimitingCharting.Item1
             };

            // Each series is given the index of its position: current gets 0, impedance 1 and
            // protection limiting 2. These match the yAxes order, so reordering one collection
            // without the other pairs a line with the wrong axis.
            int axeIndex = 0;
            linesSeries.ToList().ForEach(i => i.ScalesYAt = axeIndex++);

            timeSeries = _seriesFactory.Create();

            var xAxesCollection = new AxesCollection();
            var xAxeTimes = new Axis
            {
                ShowLabels = true,
                Name = "time"
            };


            using (var provider = _shortFormFormatterFactory.CreateExport())
            {
                // Labels follow the time series in reverse, so the last item becomes the first
                // label. A null formatter result becomes an empty string, so every point keeps its
                // own label slot.
                xAxeTimes.Labels = new List<string>
                    (
                        from i in timeSeries.Reverse()
                        select provider.Value.ToString(i.Time) ?? ""
                    );
            }

            xAxesCollection.Add(xAxeTimes);
            xAxes = xAxesCollection;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Named log-dependency factories, one for each charted quantity.
        /// </summary>
        private readonly IEntityLogDependencyFactory _driverCurrentDependencyFactory, _driverImpedanceDependencyFactory, _protectionLimitingDependencyFactory;

        private readonly IChartTimeSeriesFactory _seriesFactory;

        private readonly ILogColorsProvider _logColors;

        private readonly ExportFactory<ITimeSpanFormatterProvider> _shortFormFormatterFactory;

        #endregion
    }
}
