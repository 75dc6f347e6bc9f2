/*
 * Exercises three parts of the tune drive module without a window. An input EQ clipboard payload
 * is built, turned into XML and read back, with its EQ groups carried inside it as an
 * already-serialized byte array. A stub output channel is filled by the mock log updater and then
 * charted through log factories that MEF composes from types looked up by name. The Host catalog
 * supplies the short time-span formatter and the parts the explorer canvas needs to follow
 * quick-view events. Each test builds its own serializer or container, so the tests share no
 * state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Daltetia.Data;
using Daltetia.Data.Providers;
using Daltetia.Device.Logs;
using Daltetia.Diagnostics.Providers;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.TuneDriveModule.Module.Providers;
using Daltetia.TuneDriveModule.Module.ViewModel;
using Daltetia.TuneDriveModules.Explorer.Module.Providers;
using ExplorerViewModel = Daltetia.TuneDriveModules.Explorer.Module.ViewModel.ExplorerViewModel;
using ExplorerItemsObservableCollection = Daltetia.TuneDriveModules.Explorer.Module.ViewModel.ExplorerItemsObservableCollection;
using NoModulesViewModel = Daltetia.TuneDriveModules.Explorer.Module.ViewModel.NoModulesViewModel;
using Daltetia.Xml;
using LiveCharts.Defaults;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// Daltetia.TuneDriveModule.Module: the EQ clipboard payload (J15 copy/paste) and the simulated
    /// channel logs of a virtual device (J18). The paste providers and view models need WPF
    /// (IsConcealedConverter is an IMultiValueConverter), so they are not run here.
    /// </summary>
    public class TuneTests
    {
        [Fact]
        public void Copied_input_eq_survives_the_clipboard_xml_with_its_flat_states_and_eq_groups()
        {
            // The same serializer instance writes the EQ groups into the payload and later reads
            // them back from the pasted bytes, so both directions use one format.
            var serializer = new GroupedEntitiesSerializerProvider();
            // Two groups of different curve types, with indexes 0 and 3; their order matters
            // because the read-back expects the low shelf at position 0 and the bell at position
            // 1.
            var groups = new List<EntityGroupBase>
            {
                new LowShelfEqParameters(0, new List<EntityBase>()),
                new BellEqParameters(3, new List<EntityBase>()),
            };
            // FlattenedStates uses a collection initializer, which calls Add on the list the
            // payload already holds rather than assigning a new one; the second entry leaves
            // PreviousGain unset and is expected back as 0.0.
            var copied = new InputEqClipboardData
            {
                DeviceInfo = new SourceDeviceInfoTransferData { OemBrandId = "evtalin" },
                UserInfo = new UserSecurityPrincipalDataInfoTransferData { HideLevel = 2, OemId = "evtalin" },
                EqParamsClipboardData = serializer.Serialize(groups).ToArray(),
                FlattenedStates =
                {
                    new CurveFlatStateClipboardTransferObject { Curve = EqCurveType.LowShelf, Index = 0, IsFlat = true, PreviousGain = -4.5 },
                    new CurveFlatStateClipboardTransferObject { Curve = EqCurveType.Bell, Index = 3, IsFlat = false },
                },
            };

            // Serialize writes with Encoding.Default: the ANSI code page on Windows, but UTF-8 with a
            // byte-order mark under Mono, which the reader refuses; the mark is dropped here only.
            var xml = copied.Serialize().TrimStart('\uFEFF');
            // TryDeserialize reports a refused document by returning false rather than by
            // throwing, so this assert is where a failed read shows up.
            Assert.True(XmlString.TryDeserialize(xml, out InputEqClipboardData pasted));

            Assert.Equal("evtalin", pasted.DeviceInfo.OemBrandId);
            Assert.Equal(2, pasted.UserInfo.HideLevel);
            Assert.Equal("evtalin", pasted.UserInfo.OemId);
            // Tuples compare field by field and sequences in order, so this one assert checks the
            // number of flat states, their order and every value, including the default gain of
            // the unset entry.
            Assert.Equal(new[] { (EqCurveType.LowShelf, 0, true, -4.5), (EqCurveType.Bell, 3, false, 0.0) },
                pasted.FlattenedStates.Select(s => (s.Curve, s.Index, s.IsFlat, s.PreviousGain)));
            // The EQ bytes are opaque to the XML layer; they are only shown intact once this inner
            // deserialization yields the same group types and indexes.
            using (var stream = new MemoryStream(pasted.EqParamsClipboardData))
            {
                var eq = serializer.Deserialize(stream);
                Assert.Equal(0, Assert.IsType<LowShelfEqParameters>(eq[0]).Index);
                Assert.Equal(3, Assert.IsType<BellEqParameters>(eq[1]).Index);
            }
        }

        /// <summary>
        /// Minimal IOutputDspModel stub in which only Values carries data: it holds the entities
        /// that the mock updater fills and the log factories read, while every other member returns
        /// null or a fixed value (an empty Guid, channel 1).
        /// </summary>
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

        [Fact]
        public void Virtual_channel_logs_are_filled_with_readings_that_the_log_charts_parse()
        {
            // The three logs get binary inbound bindings with no conversion, and the three
            // counters below get scalar ones.
            var current = new AmpCurrentLog { InboundBinding = new InboundBindingBinaryConvNone() };
            var impedance = new DriverImpedanceLog { InboundBinding = new InboundBindingBinaryConvNone() };
            var protection = new AmpProtectLog { InboundBinding = new InboundBindingBinaryConvNone() };
            var channel = new Channel(current, impedance, protection,
                new AmpVhfShutdownCounter { InboundBinding = new InboundBindingScalarConvNone() },
                new AmpOvercurrentCounter { InboundBinding = new InboundBindingScalarConvNone() },
                new AmpDcFaultCounter { InboundBinding = new InboundBindingScalarConvNone() });

            // The updater reaches the channel's entities through an entity picker and fills them
            // before any chart is created, so the charts below read logs that already hold
            // readings.
            new MockLogDataUpdaterProvider().Update(new EntityPickerProvider(channel.Values));

            // The chart side as the program composes it: 047's log factories over 022's parser and series.
            var logs = typeof(IEntityLogDependencyFactory).Assembly;
            // Each assembly is reached through a type known to live in it, and each part is then
            // looked up by full name with throwOnError set, so a missing type fails the test while
            // the catalog is built.
            var data = typeof(GroupedEntitiesSerializerProvider).Assembly;
            var diagnostics = typeof(LogDbFactory).Assembly;
            // A TypeCatalog limits composition to the listed types: the two log factories and the
            // data and formatting parts listed with them.
            var container = new CompositionContainer(new TypeCatalog(
                logs.GetType("Daltetia.Device.Logs.Providers.DriverCurrentLogObserverFactory", true),
                logs.GetType("Daltetia.Device.Logs.Providers.DriverImpedanceLogObserverFactory", true),
                data.GetType("Daltetia.Data.Providers.ChartTimeSeriesFactory", true),
                data.GetType("Daltetia.Data.Providers.BarLevelConverter", true),
                data.GetType("Daltetia.Data.Providers.BlobToArrayProvider", true),
                diagnostics.GetType("Daltetia.Diagnostics.Providers.ContiguousHexadecimalStringFormatter", true),
                diagnostics.GetType("Daltetia.Diagnostics.Providers.HexadecimalVectorFormatter", true)));
            // The event aggregator is not among the catalog's types and is supplied as an instance
            // before the first GetExportedValue, which is when the factories' imports get
            // satisfied.
            container.ComposeExportedValue<IEventAggregator>(new EventAggregator());

            // Each factory is fetched by its contract name and paired with the upper bound its
            // readings must not exceed: 50 for current and 16 for impedance.
            foreach (var (name, max) in new[] { ("driver.current.log.provider", 50.0), ("driver.impedance.log.provider", 16.0) })
            {
                // The chart is disposed after each factory's check, before the next factory is
                // used.
                using (var chart = container.GetExportedValue<IEntityLogDependencyFactory>(name).Create(channel))
                {
                    // Only the first 48 points are taken, so the count assert proves the series
                    // held at least 48, and the range assert puts each of those Y values between 0
                    // and the bound, inclusive.
                    var slots = chart.Values.Cast<ObservablePoint>().Select(p => p.Y).Take(48).ToList();
                    Assert.Equal(48, slots.Count);
                    Assert.All(slots, y => Assert.InRange(y, 0.0, max));
                }
            }
        }

        [Fact]
        public void The_log_charts_short_time_format_names_whole_days_and_the_last_minute_of_an_hour()
        {
            // The formatter that the channel log charts label their time axis with (GraphElementsFactoryProvider).
            var container = new CompositionContainer(HostCatalog.Create(), true);
            // The formatter is picked out by its contract name from the full Host catalog.
            var format = container.GetExportedValue<ITimeSpanFormatterProvider>("shortform.timespan.formatter");

            // A whole number of days drops the smaller units, so two days prints only "2 d".
            Assert.Equal("2 d", format.ToString(TimeSpan.FromDays(2)));
            // 59 minutes, just under an hour, stays in minutes.
            Assert.Equal("59 mins", format.ToString(TimeSpan.FromMinutes(59)));
            // One day and three hours shows both units, and the zero minutes are left out.
            Assert.Equal("1 d 3 h", format.ToString(new TimeSpan(1, 3, 0, 0)));
        }

        [Fact]
        public void The_shells_quick_view_reaches_the_canvas_that_the_drive_module_tiles_bind()
        {
            // The second argument makes the container thread-safe.
            var container = new CompositionContainer(HostCatalog.Create(), true);
            // Made on a thread of its own, with no synchronisation context (a pool thread may carry one that
            // an earlier test left): with no UI thread, the canvas's UIThread subscriber runs on the publishing thread.
            EventAggregator events = null;
            // Join waits for the thread to finish, so the aggregator exists before it is composed;
            // the thread exists only for this construction.
            var maker = new System.Threading.Thread(() => events = new EventAggregator());
            maker.Start();
            maker.Join();
            container.ComposeExportedValue<IEventAggregator>(events);
            var session = container.GetExportedValue<ApplicationSession>();
            // The quick view is set on the shared session before the canvas is built, so the first
            // assert checks that the canvas starts from the session's value.
            session.DriveModuleQuickView = DriveModuleQuickView.Gain;

            // The canvas as the Host builds it, less the collaborators that need WPF (curve brushes,
            // thumbnails, meters) and that showing the quick view does not touch.
            var canvas = new ExplorerViewModel(events, container.GetExportedValue<ExplorerItemsObservableCollection>(),
                container.GetExportedValue<NoModulesViewModel>(), null, null, null, null, null, null,
                container.GetExportedValue<ContentViewExtentProvider>(), null, null, null, null, null, null, null, null, null, session);
            // The canvas's initial value comes from the session passed as its last constructor
            // argument.
            Assert.Equal(DriveModuleQuickView.Gain, canvas.QuickView);

            // What ShellViewModel's ChangeQuickViewCommand publishes.
            events.GetEvent<DriveModuleQuickViewChangedEvent>().Publish(DriveModuleQuickView.Impedance);
            // Because the aggregator was made without a synchronization context, the subscriber
            // has already run when Publish returns, and the new value can be read at once.
            Assert.Equal(DriveModuleQuickView.Impedance, canvas.QuickView);
        }
    }
}
