using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Data;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using System.Collections.ObjectModel;
using Daltetia.FullMode.Module.Helpers;

namespace Daltetia.FullMode.Module.Models
{
    /// <summary>
    /// Represents output (amp) channel information with summary statistics.
    /// </summary>
    public class OutputChannelInfo : BindableBase, IDisposable
    {
        private readonly IOutputDspModel _outputDsp;
        private readonly Collection<EntityBase> _archiveEntities;
        private readonly uint _ampObjectNumber;
        private readonly uint _driverObjectNumber;
        private readonly int _channelNumber;
        private readonly IChartTimeSeriesFactory _timeSeriesFactory;
        private readonly List<System.ComponentModel.Composition.ExportLifetimeContext<IBlobArrayToParameterArrayProvider>> _parserContexts;
        private readonly List<System.ComponentModel.Composition.ExportLifetimeContext<IGarsanixValueToDoubleConverter>> _converterContexts;
        private bool _isDisposed;
        private int _expandedOutputChart = -1; // -1 = none, 0-4 = chart index

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputChannelInfo"/> class.
        /// </summary>
        public OutputChannelInfo(IOutputDspModel outputDsp, ExportFactory<IBlobArrayToParameterArrayProvider> blobParserFactory, ExportFactory<IGarsanixValueToDoubleConverter> converterFactory, IChartTimeSeriesFactory timeSeriesFactory)
        {
            _outputDsp = outputDsp;
            // Null archive entities mean live mode; lookups then match entities by channel against
            // _outputDsp.
            _archiveEntities = null;
            _channelNumber = outputDsp.ChannelNo;
            _timeSeriesFactory = timeSeriesFactory;
            _parserContexts = new List<ExportLifetimeContext<IBlobArrayToParameterArrayProvider>>();
            _converterContexts = new List<ExportLifetimeContext<IGarsanixValueToDoubleConverter>>();

            // Create shared time series for all charts
            var timeSeries = timeSeriesFactory.Create().Reverse().ToList();
            TimeAxisLabels = ChartHelper.CreateTimeAxisLabels(timeSeries);

            // Use ExportFactory to create fresh instances for each chart
            CurrentSeriesCollection = CreateChannelChart<AmpCurrentLog>(
                $"Output {outputDsp.ChannelNo} Current",
                System.Windows.Media.Color.FromRgb(0, 176, 80), 0, 10000, 0, 50, timeSeries, blobParserFactory, converterFactory);

            ProtectGainSeriesCollection = CreateChannelChart<AmpProtectLog>(
                $"Output {outputDsp.ChannelNo} Protect Gain",
                System.Windows.Media.Color.FromRgb(220, 20, 60), 0, 10000, 0, 50, timeSeries, blobParserFactory, converterFactory);

            GainReductionSeriesCollection = CreateChannelChart<AmpGainReductionLog>(
                $"Output {outputDsp.ChannelNo} Gain Reduction",
                System.Windows.Media.Color.FromRgb(255, 140, 0), 0, 10000, 0, 50, timeSeries, blobParserFactory, converterFactory);

            ProtectReasonSeriesCollection = CreateChannelChart<AmpProtectReasonLog>(
                $"Output {outputDsp.ChannelNo} Protect Reason",
                System.Windows.Media.Color.FromRgb(138, 43, 226), 0, 10, 0, 10, timeSeries, blobParserFactory, converterFactory,
                value => FormatProtectReasonLabel(value));

            ImpedanceSeriesCollection = CreateChannelChart<DriverImpedanceLog>(
                $"Output {outputDsp.ChannelNo} Impedance",
                System.Windows.Media.Color.FromRgb(0, 191, 255), -1204, 5204, 0, 16, timeSeries, blobParserFactory, converterFactory, null, useColumnSeries: true);
        }

        /// <summary>
        /// Creates an OutputChannelInfo from archive entities instead of live OutputDspModel.
        /// </summary>
        /// <param name="channelNumber">The output channel number (1-based).</param>
        /// <param name="ampObjectNumber">The object number of the AmpStatusModule to use for data.</param>
        /// <param name="driverObjectNumber">The object number of the DriverStatusModule to use for impedance data.</param>
        /// <param name="entities">The archive entity collection containing historical data.</param>
        /// <param name="blobParserFactory">Factory for creating blob parsers.</param>
        /// <param name="converterFactory">Factory for creating value converters.</param>
        /// <param name="timeSeriesFactory">Factory for creating time series.</param>
        /// <returns>A new instance of OutputChannelInfo populated from archive data.</returns>
        public static OutputChannelInfo FromArchive(
            int channelNumber,
            uint ampObjectNumber,
            uint driverObjectNumber,
            Collection<EntityBase> entities,
            ExportFactory<IBlobArrayToParameterArrayProvider> blobParserFactory,
            ExportFactory<IGarsanixValueToDoubleConverter> converterFactory,
            IChartTimeSeriesFactory timeSeriesFactory)
        {
            return new OutputChannelInfo(channelNumber, ampObjectNumber, driverObjectNumber, entities, blobParserFactory, converterFactory, timeSeriesFactory);
        }

        private OutputChannelInfo(
            int channelNumber,
            uint ampObjectNumber,
            uint driverObjectNumber,
            Collection<EntityBase> entities,
            ExportFactory<IBlobArrayToParameterArrayProvider> blobParserFactory,
            ExportFactory<IGarsanixValueToDoubleConverter> converterFactory,
            IChartTimeSeriesFactory timeSeriesFactory)
        {
            // No live model is set in archive mode, so every lookup must go through
            // _archiveEntities and never through _outputDsp.
            _outputDsp = null;
            // A non-null archive collection marks this instance as archive-backed; the value
            // lookups use it to choose between object number and live channel matching.
            _archiveEntities = entities;
            _channelNumber = channelNumber;
            _ampObjectNumber = ampObjectNumber;
            _driverObjectNumber = driverObjectNumber;
            _timeSeriesFactory = timeSeriesFactory;
            _parserContexts = new List<ExportLifetimeContext<IBlobArrayToParameterArrayProvider>>();
            _converterContexts = new List<ExportLifetimeContext<IGarsanixValueToDoubleConverter>>();

            // Create shared time series for all charts
            var timeSeries = timeSeriesFactory.Create().Reverse().ToList();
            TimeAxisLabels = ChartHelper.CreateTimeAxisLabels(timeSeries);

            // Use ExportFactory to create fresh instances for each chart
            CurrentSeriesCollection = CreateChannelChartFromArchive<AmpCurrentLog>(
                $"Output {channelNumber} Current",
                System.Windows.Media.Color.FromRgb(0, 176, 80), 0, 10000, 0, 50, timeSeries, ampObjectNumber, blobParserFactory, converterFactory);

            ProtectGainSeriesCollection = CreateChannelChartFromArchive<AmpProtectLog>(
                $"Output {channelNumber} Protect Gain",
                System.Windows.Media.Color.FromRgb(220, 20, 60), 0, 10000, 0, 50, timeSeries, ampObjectNumber, blobParserFactory, converterFactory);

            GainReductionSeriesCollection = CreateChannelChartFromArchive<AmpGainReductionLog>(
                $"Output {channelNumber} Gain Reduction",
                System.Windows.Media.Color.FromRgb(255, 140, 0), 0, 10000, 0, 50, timeSeries, ampObjectNumber, blobParserFactory, converterFactory);

            ProtectReasonSeriesCollection = CreateChannelChartFromArchive<AmpProtectReasonLog>(
                $"Output {channelNumber} Protect Reason",
                System.Windows.Media.Color.FromRgb(138, 43, 226), 0, 10, 0, 10, timeSeries, ampObjectNumber, blobParserFactory, converterFactory,
                value => FormatProtectReasonLabel(value));

            ImpedanceSeriesCollection = CreateChannelChartFromArchive<DriverImpedanceLog>(
                $"Output {channelNumber} Impedance",
                System.Windows.Media.Color.FromRgb(0, 191, 255), -1204, 5204, 0, 16, timeSeries, driverObjectNumber, blobParserFactory, converterFactory, null, useColumnSeries: true);
        }

        /// <summary>
        /// Gets the channel number.
        /// </summary>
        public int ChannelNumber => _channelNumber;
        /// <summary>
        /// Gets the current value series collection.
        /// </summary>
        public SeriesCollection CurrentSeriesCollection { get; }

        /// <summary>
        /// Gets the protect gain value series collection.
        /// </summary>
        public SeriesCollection ProtectGainSeriesCollection { get; }

        /// <summary>
        /// Gets the gain reduction value series collection.
        /// </summary>
        public SeriesCollection GainReductionSeriesCollection { get; }

        /// <summary>
        /// Gets the protect reason value series collection.
        /// </summary>
        public SeriesCollection ProtectReasonSeriesCollection { get; }

        /// <summary>
        /// Gets the impedance value series collection.
        /// </summary>
        public SeriesCollection ImpedanceSeriesCollection { get; }

        /// <summary>
        /// Gets the time axis labels shared by all charts.
        /// </summary>
        public string[] TimeAxisLabels { get; }

        /// <summary>
        /// Gets or sets the currently expanded output chart index (-1 = none, 0-4 = chart index).
        /// </summary>
        public int ExpandedOutputChart
        {
            get => _expandedOutputChart;
            set => SetProperty(ref _expandedOutputChart, value);
        }

        /// <summary>
        /// Gets the command to toggle the expanded state of an output chart.
        /// </summary>
        public System.Windows.Input.ICommand ToggleOutputChartCommand => new DelegateCommand<int?>(chartIndex =>
        {
            if (chartIndex.HasValue)
            {
                // Selecting the chart that is already expanded collapses it back to -1; any other
                // index replaces the current one, so at most one chart is expanded.
                ExpandedOutputChart = ExpandedOutputChart == chartIndex.Value ? -1 : chartIndex.Value;
            }
        });

        /// <summary>
        /// Creates a channel chart from live OutputDspModel.
        /// </summary>
        private SeriesCollection CreateChannelChart<TEntity>(
            string title,
            System.Windows.Media.Color color,
            int garsanixMin,
            int garsanixMax,
            double displayMin,
            double displayMax,
            List<ITimeSeriesItem> timeSeries,
            ExportFactory<IBlobArrayToParameterArrayProvider> blobParserFactory,
              ExportFactory<IGarsanixValueToDoubleConverter> converterFactory,
              Func<double, string> labelFormatter = null,
              bool useColumnSeries = false) where TEntity : EntityBase
        {
            // Only the first entity of this type whose Channel is this output is used. With none,
            // an empty collection is returned and the chart shows nothing.
            var entity = _outputDsp.Parent.AllEntities.OfType<TEntity>().FirstOrDefault(e => e.Channel == _outputDsp);
            if (entity == null) return new SeriesCollection();

            // Every slot starts as NaN, so time slots the parser never reaches show as gaps
            // instead of zero. The X value is the time item's index, which matches the reversed
            // shared time series.
            var values = new ChartValues<ObservablePoint>(timeSeries.Select(i => new ObservablePoint(i.Index, double.NaN)));
            var displayRange = displayMax - displayMin;

            // Create fresh instances using factory
            var parserContext = blobParserFactory.CreateExport();
            var converterContext = converterFactory.CreateExport();
            // Each parser and converter export is kept until Dispose so its lifetime context can
            // release it; a chart that is never built, because no entity matched, creates none.
            _parserContexts.Add(parserContext);
            _converterContexts.Add(converterContext);

            // The garsanix bounds set the raw value range that the converter maps onto 0..1, so each
            // chart needs its own converter instance.
            converterContext.Value.GarsanixMin = garsanixMin;
            converterContext.Value.GarsanixMax = garsanixMax;

            // The entity types differ and are only known to share a Value property, so it is read
            // dynamically. A non-byte[] Value becomes null and the chart stays empty.
            var bytes = ((dynamic)entity).Value as byte[];

            // Blobs of two bytes or fewer are not parsed, so every point of that chart stays NaN
            // and draws as a gap.
            if (bytes != null && bytes.Length > 2)
            {
                try
                {
                    // The parser receives its own copy of the entity's bytes.
                    var seriesBytes = bytes.ToArray();
                    parserContext.Value.Parse(seriesBytes, 128, converterContext.Value, 
                        i => { }, // startIndexAction
                        (index, value) =>
                        {
                            // The parser may report indices past the time series length; those
                            // values are dropped rather than growing the chart.
                            if (index < values.Count)
                            {
                                // The converter yields a 0..1 fraction of the garsanix range. With
                                // display range 0..50 a fraction of 0.4 plots as 20; for
                                // impedance, 0..16 turns 0.25 into 4.
                                values[index].Y = displayMin + value * displayRange;
                            }
                        },
                        index =>
                        {
                            if (index < values.Count)
                            {
                                // Slots the parser marks as invalid are reset to NaN so they
                                // render as gaps.
                                values[index].Y = double.NaN;
                            }
                        });
                }
                catch (InvalidOperationException) { }
            }

            // Create line series (or column series for impedance)
            var brush = new System.Windows.Media.SolidColorBrush(color);
            var fillBrush = brush.Clone();
            // The fill is a cloned brush, so lowering its opacity leaves the stroke brush fully
            // opaque.
            fillBrush.Opacity = 0.05;

            Series series;
            if (useColumnSeries)
            {
                series = new ColumnSeries
                {
                    Values = values,
                    Fill = brush,
                    Title = title,
                    MaxColumnWidth = double.PositiveInfinity,
                    ColumnPadding = 1
                };
            }
            else
            {
                series = new LineSeries
                {
                    Values = values,
                    Stroke = brush,
                    StrokeThickness = 2,
                    Title = title,
                    Fill = fillBrush,
                    PointGeometry = null,
                    LineSmoothness = 0
                };
            }

            // Apply label formatter if provided (for coded values like ProtectReason)
            if (labelFormatter != null)
            {
                // Tooltip labels receive the scaled Y, so the formatter must expect display units,
                // which for protect reason are the raw code.
                series.LabelPoint = chartPoint => labelFormatter(chartPoint.Y);
            }

            return new SeriesCollection { series };
        }

        /// <summary>
        /// Gets a value from the entity matching this channel.
        /// </summary>
        private TValue GetEntityValue<TEntity, TValue>(Func<TEntity, TValue> valueSelector, TValue defaultValue = default) where TEntity : EntityBase
        {
            // When using archive data, filter by object number instead of channel
            TEntity entity;
            if (_archiveEntities != null)
            {
                // Amp values in archive mode come from the amp object number. Driver values use
                // GetDriverEntityValue instead.
                entity = _archiveEntities.OfType<TEntity>().FirstOrDefault(e => e.ObjectNumber == _ampObjectNumber);
            }
            else
            {
                entity = _outputDsp.Parent.AllEntities.OfType<TEntity>().FirstOrDefault(i => i.Channel == _outputDsp);
            }
            // With no matching entity the default is returned: 0 for counters and doubles, and an
            // empty array for the byte logs.
            return entity != null ? valueSelector(entity) : defaultValue;
        }

        /// <summary>
        /// Gets a value from the driver entity matching this output channel.
        /// Uses the driver object number for archive data, or searches by channel for live data.
        /// </summary>
        private TValue GetDriverEntityValue<TEntity, TValue>(Func<TEntity, TValue> valueSelector, TValue defaultValue = default) where TEntity : EntityBase
        {
            TEntity entity;
            if (_archiveEntities != null)
            {
                // Driver values come from a separate object, so this cannot share GetEntityValue's
                // amp object number.
                entity = _archiveEntities.OfType<TEntity>().FirstOrDefault(e => e.ObjectNumber == _driverObjectNumber);
            }
            else
            {
                // In live mode amp and driver entities are both found by channel, so the two
                // getters only differ in archive mode.
                entity = _outputDsp.Parent.AllEntities.OfType<TEntity>().FirstOrDefault(i => i.Channel == _outputDsp);
            }
            return entity != null ? valueSelector(entity) : defaultValue;
        }

        /// <summary>
        /// Creates a channel chart from pre-loaded archive entities.
        /// </summary>
        /// <param name="title">Chart series title.</param>
        /// <param name="color">Primary series color.</param>
        /// <param name="garsanixMin">Minimum Garsanix value.</param>
        /// <param name="garsanixMax">Maximum Garsanix value.</param>
        /// <param name="displayMin">Minimum display value.</param>
        /// <param name="displayMax">Maximum display value.</param>
        /// <param name="timeSeries">Shared time series items.</param>
        /// <param name="objectNumber">The specific object number to use.</param>
        /// <param name="blobParserFactory">Factory for blob parsers.</param>
        /// <param name="converterFactory">Factory for value converters.</param>
        /// <param name="labelFormatter">Optional formatter for coded values (e.g., ProtectReason). When provided, adds LabelPoint to show descriptions.</param>
        private SeriesCollection CreateChannelChartFromArchive<TEntity>(
            string title,
            System.Windows.Media.Color color,
            int garsanixMin,
            int garsanixMax,
            double displayMin,
            double displayMax,
            List<ITimeSeriesItem> timeSeries,
            uint objectNumber,
            ExportFactory<IBlobArrayToParameterArrayProvider> blobParserFactory,
            ExportFactory<IGarsanixValueToDoubleConverter> converterFactory,
            Func<double, string> labelFormatter = null,
            bool useColumnSeries = false) where TEntity : EntityBase
        {
            // Archive charts match by object number because archive entities are not tied to a
            // live channel. The first match wins.
            var entity = _archiveEntities.OfType<TEntity>().FirstOrDefault(e => e.ObjectNumber == objectNumber);
            if (entity == null) return new SeriesCollection();

            var values = new ChartValues<ObservablePoint>(timeSeries.Select(i => new ObservablePoint(i.Index, double.NaN)));
            var displayRange = displayMax - displayMin;

            // Create fresh instances using factory
            var parserContext = blobParserFactory.CreateExport();
            var converterContext = converterFactory.CreateExport();
            _parserContexts.Add(parserContext);
            _converterContexts.Add(converterContext);

            converterContext.Value.GarsanixMin = garsanixMin;
            converterContext.Value.GarsanixMax = garsanixMax;

            var bytes = ((dynamic)entity).Value as byte[];

            if (bytes != null && bytes.Length > 2)
            {
                try
                {
                    parserContext.Value.Parse(bytes, 128, converterContext.Value,
                        i => { }, // startIndexAction
                        (index, value) =>
                        {
                            if (index < values.Count)
                            {
                                values[index].Y = displayMin + value * displayRange;
                            }
                        },
                        index =>
                        {
                            if (index < values.Count)
                            {
                                values[index].Y = double.NaN;
                            }
                        });
                }
                catch (InvalidOperationException) { }
            }

            // Create line series (or column series for impedance)
            var brush = new System.Windows.Media.SolidColorBrush(color);
            var fillBrush = brush.Clone();
            fillBrush.Opacity = 0.05;

            Series series;
            if (useColumnSeries)
            {
                series = new ColumnSeries
                {
                    Values = values,
                    Fill = brush,
                    Title = title,
                    MaxColumnWidth = double.PositiveInfinity,
                    ColumnPadding = 1
                };
            }
            else
            {
                series = new LineSeries
                {
                    Values = values,
                    Stroke = brush,
                    StrokeThickness = 2,
                    Title = title,
                    Fill = fillBrush,
                    PointGeometry = null,
                    LineSmoothness = 0
                };
            }

            // Apply label formatter if provided (for coded values like ProtectReason)
            if (labelFormatter != null)
            {
                series.LabelPoint = chartPoint => labelFormatter(chartPoint.Y);
            }

            return new SeriesCollection { series };
        }

        /// <summary>
        /// Formats a ProtectReason code as a human-readable label.
        /// </summary>
        /// <param name="reasonCode">The numeric reason code from protection log.</param>
        /// <returns>Human-readable protection state description.</returns>
        private static string FormatProtectReasonLabel(double reasonCode)
        {
            // Rounding absorbs small conversion error, so 6.98 shows as code 6. Codes outside
            // 0..10 show as Unknown with the number.
            int code = (int)System.Math.Round(reasonCode);
            return code switch
            {
                10 => "DT - DSP Temperature",
                9 => "TXT - Transformer Temperature",
                8 => "HST - Heatsink Temperature",
                7 => "PP - Power Protection (PSU)",
                6 => "BP - Breaker Protection (Mains Current)",
                5 => "PI - Powercon Protection (32A)",
                4 => "Ht - High Tension Rail (Voltage)",
                3 => "Vhf - Very High Frequency",
                2 => "Clip - Clipping (Voltage)",
                1 => "AI - Amplifier Current",
                0 => "N - Gain Fade-up (Power On)",
                _ => $"Unknown ({code})"
            };
        }

        /// <summary>
        /// Gets the VHF mute events count.
        /// </summary>
        public int VhfMuteEvents => GetEntityValue<AmpVhfMuteCounter, int>(e => e.Value);

        /// <summary>
        /// Gets the over danger VHF shutdown events count.
        /// </summary>
        public int OverDangerVhfMuteEvents => GetEntityValue<AmpVhfShutdownCounter, int>(e => e.Value);
        /// <summary>
        /// Gets the over danger current events count.
        /// </summary>
        public int OverDangerCurrentEvents => GetEntityValue<AmpOvercurrentCounter, int>(e => e.Value);

        /// <summary>
        /// Gets the current shutdown events count.
        /// </summary>
        public int CurrentShutdownEvents => GetEntityValue<AmpOvercurrentShutdownCounter, int>(e => e.Value);

        /// <summary>
        /// Gets the current log.
        /// </summary>
        public byte[] Current => GetEntityValue<AmpCurrentLog, byte[]>(e => e.Value, new byte[0]);
        /// <summary>
        /// Gets the gain reduction log.
        /// </summary>
        public byte[] GainReductionLog => GetEntityValue<AmpGainReductionLog, byte[]>(e => e.Value, new byte[0]);

        /// <summary>
        /// Gets the protect gain log.
        /// </summary>
        public byte[] ProtectGain => GetEntityValue<AmpProtectLog, byte[]>(e => e.Value, new byte[0]);

        /// <summary>
        /// Gets the protect reason log.
        /// </summary>
        public byte[] ProtectReasonLog => GetEntityValue<AmpProtectReasonLog, byte[]>(e => e.Value, new byte[0]);

        /// <summary>
        /// Gets the DC fault protection events count.
        /// </summary>
        public int DcFaultProtectionEvents => GetEntityValue<AmpDcFaultCounter, int>(e => e.Value);

        /// <summary>
        /// Gets the maximum power per channel.
        /// </summary>
        public double MaxPowerPerChannel => GetEntityValue<AmpMaxPowerPerChannel, double>(e => e.Value);

        /// <summary>
        /// Gets the impedance value.
        /// </summary>
        public double Impedance => GetDriverEntityValue<DriverImpedance, double>(e => e.Value);

        /// <summary>
        /// Gets the maximum impedance value.
        /// </summary>
        public double MaxImpedance => GetDriverEntityValue<DriverMaxImpedance, double>(e => e.Value);

        /// <summary>
        /// Gets the minimum impedance value.
        /// </summary>
        public double MinImpedance => GetDriverEntityValue<DriverMinImpedance, double>(e => e.Value);

        /// <summary>
        /// Gets the load value.
        /// </summary>
        public double Load => GetDriverEntityValue<DriverLoad, double>(e => e.Value);

        /// <summary>
        /// Gets the minimum impedance formatted for table display.
        /// Returns "Any" when ≤ 0.1 Ohm.
        /// </summary>
        public string MinImpedanceDisplay
        {
            get
            {
                var value = MinImpedance;
                // Minimums at or below 0.1 ohm mean no lower limit, so 0 shows as "Any".
                if (value <= 0.1) return "Any";
                return value.ToString("N2") + "Ω";
            }
        }

        /// <summary>
        /// Gets the maximum impedance formatted for table display.
        /// Returns "Any" when >= 1000 Ohm or ≤ 0.1 Ohm.
        /// </summary>
        public string MaxImpedanceDisplay
        {
            get
            {
                var value = MaxImpedance;
                // Maximums of 1000 ohm or more, or at or below 0.1, are treated as unlimited. 8
                // shows as "8.00Ω", and 1200 shows as "Any".
                if (value >= 1000 || value <= 0.1) return "Any";
                return value.ToString("N2") + "Ω";
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Disposes the channel info and its converters.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls are harmless. Contexts are disposed in one pass, and the lists are
            // not cleared afterwards.
            if (_isDisposed) return;
            _parserContexts.ForEach(ctx => ctx?.Dispose());
            _converterContexts.ForEach(ctx => ctx?.Dispose());
            _isDisposed = true;
        }
        #endregion IDisposable Members
    }
}
