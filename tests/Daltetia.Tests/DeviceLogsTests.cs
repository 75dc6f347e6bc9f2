/*
 * Each factory is composed with the test parts in its own MEF container and given a stub channel
 * holding logs built by Log. Receive pushes shorts through a log's inbound binding, and the
 * asserts read the chart back. Values come through ShortsPerSlot and Span, one per slot of
 * FourSlots' four-slot series. Log must come before Receive, because Receive casts the binding
 * that Log sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Daltetia.Data;
using Daltetia.Device.Logs;
using LiveCharts.Defaults;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>J18 channel log charts: the log factories of Daltetia.Device.Logs.Providers, composed by MEF, turn a channel's log into chart points.</summary>
    public class DeviceLogsTests
    {
        // The three parts the factories import, written here for the test (022's own do not build yet).

        sealed class Slot : ITimeSeriesItem
        {
            public Slot(int index) { Index = index; }
            public int Index { get; }
            /// <summary>
            /// Slot times step by three minutes, so indexes 0 to 3 give 0, 3, 6 and 9 minutes,
            /// while the charts are expected to show X as 3, 2, 1, 0.
            /// </summary>
            public TimeSpan Time => TimeSpan.FromMinutes(3 * Index);
        }

        [Export(typeof(IChartTimeSeriesFactory))]
        sealed class FourSlots : IChartTimeSeriesFactory
        {
            /// <summary>
            /// Four slots fix the series length: a longer log has its extra values dropped, and a
            /// shorter one leaves the remaining slots NaN.
            /// </summary>
            public IEnumerable<ITimeSeriesItem> Create() => Enumerable.Range(0, 4).Select(i => new Slot(i));
        }

        /// <summary>Gives a raw value as a fraction of GarsanixMin..GarsanixMax.</summary>
        [Export("bar.level.converter", typeof(IGarsanixValueToDoubleConverter))]
        [PartCreationPolicy(CreationPolicy.NonShared)]
        sealed class Span : IGarsanixValueToDoubleConverter
        {
            public int GarsanixMin { get; set; }
            public int GarsanixMax { get; set; }
            /// <summary>
            /// Maps GarsanixMin to 0 and GarsanixMax to 1; for example min 0, max 10000 and value
            /// 2000 give 0.2, which the current chart is expected to show as 10 on its 0 to 50
            /// range.
            /// </summary>
            public double Convert(short value) => (value - GarsanixMin) / (double)(GarsanixMax - GarsanixMin);
        }

        /// <summary>Reads one little-endian short a slot; a slot equal to the marker value is reported as a marker.</summary>
        [Export(typeof(IBlobArrayToParameterArrayProvider))]
        [PartCreationPolicy(CreationPolicy.NonShared)]
        sealed class ShortsPerSlot : IBlobArrayToParameterArrayProvider
        {
            public void Parse(byte[] blob, int markerValue, IGarsanixValueToDoubleConverter provider, Action<int> setCount,
                Action<int, double> valueFound, Action<int> markerValueFound)
            {
                // The count is the number of whole shorts, so an odd trailing byte is ignored, and
                // five shorts report five even though the series has four slots.
                setCount(blob.Length / 2);
                for (var i = 0; i < blob.Length / 2; i++)
                {
                    // ToInt16 reads in platform byte order, the same order GetBytes writes in
                    // Receive, so the sent values come back unchanged.
                    var value = BitConverter.ToInt16(blob, 2 * i);
                    // A marker slot gets no value callback; the tests see it as NaN plus its index
                    // in MarkerPoints.
                    if (value == markerValue) markerValueFound(i);
                    else valueFound(i, provider.Convert(value));
                }
            }
        }

        sealed class Channel : IOutputDspModel
        {
            public Channel(params EntityBase[] values) { Values = values; }
            public IReadOnlyList<EntityBase> Values { get; }
            public Guid Id => Guid.Empty;
            public IDeviceModelLayout Parent => null;
            public int ChannelNo => 1;
            public RouteSource Route => null;
            public RouteDanteSource DanteRoute => null;
            public RouteSocketSelect RouteSocket => null;
            public IReadOnlyList<EntityGroupBase> EqCurveParameters => null;
            public IReadOnlyList<EntityBase> LimiterValues => null;
            public IBridgeConfiguration BridgeConfiguration => null;
            public IReadOnlyList<ISupportedFilter> XOverHighPassFilters => null;
            public IReadOnlyList<ISupportedFilter> XOverLowPassFilters => null;
            public object Device => null;
        }

        const string Current = "driver.current.log.provider";

        /// <summary>
        /// Every call builds a new container, so no part instance is shared between tests. GetType
        /// with true throws if a provider type is missing from the assembly, and GetExportedValue
        /// throws unless exactly one export carries the name.
        /// </summary>
        static IEntityLogDependencyFactory Factory(string exportName)
        {
            var logs = typeof(IEntityLogDependencyFactory).Assembly;
            var catalog = new TypeCatalog(
                logs.GetType("Daltetia.Device.Logs.Providers.DriverCurrentLogObserverFactory", true),
                logs.GetType("Daltetia.Device.Logs.Providers.DriverImpedanceLogObserverFactory", true),
                logs.GetType("Daltetia.Device.Logs.Providers.ProtectionLimitingLogObserverFactory", true),
                typeof(FourSlots), typeof(Span), typeof(ShortsPerSlot));
            return new CompositionContainer(catalog).GetExportedValue<IEntityLogDependencyFactory>(exportName);
        }

        static EntityBase Log(Type logType)
        {
            var log = (EntityBase)Activator.CreateInstance(logType);
            log.InboundBinding = new InboundBindingBinaryConvNone();
            return log;
        }

        /// <summary>The device sends the log: one short a slot.</summary>
        static void Receive(EntityBase log, params short[] slots)
        {
            // Each short becomes two bytes, so three shorts make a six-byte payload, and that
            // length also goes into NumBytes.
            var blob = slots.SelectMany(BitConverter.GetBytes).ToArray();
            ((InboundBindingBinaryConvNone)log.InboundBinding).Parse(new GarsanixBinaryMessageEventArgs { Payload = blob, NumBytes = (short)blob.Length });
        }

        static double[] Ys(ILogEntityDependency chart) => chart.Values.Cast<ObservablePoint>().Select(p => p.Y).ToArray();

        [Theory]
        [InlineData(Current, typeof(AmpCurrentLog), 0, 10000, 0.0, 50.0)]
        [InlineData("driver.impedance.log.provider", typeof(DriverImpedanceLog), -1204, 5204, 0.0, 16.0)]
        [InlineData("protection.limiting.log.provider", typeof(AmpProtectLog), -8000, 0, -40.0, 0.0)]
        public void Chart_shows_the_channel_log_scaled_from_the_raw_range_onto_the_display_range(string exportName, Type logType, int rawMin, int rawMax, double min, double max)
        {
            var log = Log(logType);
            // Sends the raw minimum, the integer midpoint and the raw maximum; for the impedance
            // row (-1204 + 5204) / 2 = 2000, which is halfway and so expected as 8 on 0 to 16, and
            // the fourth slot stays NaN.
            Receive(log, (short)rawMin, (short)((rawMin + rawMax) / 2), (short)rawMax);

            // The log sits after another entity, so the factory has to pick it out of Values by
            // type rather than take the first entry.
            var chart = Factory(exportName).Create(new Channel(new Wink(), log));

            Assert.Same(log, chart.LogSource);
            Assert.Equal(new double[] { 3, 2, 1, 0 }, chart.Values.Cast<ObservablePoint>().Select(p => p.X));
            Assert.Equal(new[] { min, (min + max) / 2, max, double.NaN }, Ys(chart));
            Assert.Empty(chart.MarkerPoints);
        }

        [Fact]
        public void Each_new_log_replaces_the_points_leaving_marked_slots_empty_and_dropping_slots_past_the_series()
        {
            var log = Log(typeof(AmpCurrentLog));
            var chart = Factory(Current).Create(new Channel(log));
            Assert.All(Ys(chart), y => Assert.True(double.IsNaN(y)));

            // 10000 is the top of the range (50), 128 comes back as a marker, 2000 and 4000 give
            // 10 and 20, and 6000 falls past the fourth slot.
            Receive(log, 10000, 128, 2000, 4000, 6000);
            Assert.Equal(new[] { 50, double.NaN, 10, 20 }, Ys(chart));
            Assert.Equal(new[] { 1 }, chart.MarkerPoints);

            // The shorter log wipes the earlier values: slot 0 becomes the marker, slot 1 reads 0,
            // and the rest return to NaN.
            Receive(log, 128, 0);
            Assert.Equal(new[] { double.NaN, 0, double.NaN, double.NaN }, Ys(chart));
            Assert.Equal(new[] { 0 }, chart.MarkerPoints);
        }

        [Fact]
        public void Disposed_chart_no_longer_follows_the_log()
        {
            var log = Log(typeof(AmpCurrentLog));
            var chart = Factory(Current).Create(new Channel(log));
            Receive(log, 2000);

            // After Dispose the chart keeps the 10 from 2000 and ignores the later log.
            chart.Dispose();
            Receive(log, 4000, 6000);

            Assert.Equal(new[] { 10, double.NaN, double.NaN, double.NaN }, Ys(chart));
        }

        [Theory]
        [InlineData(Current, typeof(AmpCurrentLog))]
        [InlineData("driver.impedance.log.provider", typeof(DriverImpedanceLog))]
        [InlineData("protection.limiting.log.provider", typeof(AmpProtectLog))]
        public void Channel_without_the_factory_log_is_refused(string exportName, Type logType)
        {
            // The channel only gets the two log types this factory does not read.
            var others = new[] { typeof(AmpCurrentLog), typeof(DriverImpedanceLog), typeof(AmpProtectLog) }.Where(t => t != logType).Select(Log).ToArray();

            Assert.Throws<InvalidOperationException>(() => Factory(exportName).Create(new Channel(others)));
        }
    }
}
