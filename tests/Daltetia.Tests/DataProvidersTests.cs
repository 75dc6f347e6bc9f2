/*
 * Tests the data providers by composing them through MEF together with the diagnostics providers,
 * with one event aggregator supplied from outside so that logged errors can be observed. The tests
 * cover how copied EQ groups round-trip through the serializer, how quantised tables snap values,
 * how the entity index handles repeated or absent addresses, how log blobs are decoded, and how
 * unknown devices or layers are refused. xUnit builds a new instance of this class for each test,
 * so each test gets its own container, and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Daltetia.Data;
using Daltetia.Data.Providers;
using Daltetia.Diagnostics;
using Daltetia.Diagnostics.Providers;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// Daltetia.Data.Providers, composed by MEF with the diagnostics providers as the Host does: the EQ
    /// clipboard (J15), the quantised tables the curves snap to, the device entity index, the log blobs
    /// and the device model lookup.
    /// </summary>
    public class DataProvidersTests : IDisposable
    {
        readonly CompositionContainer _container;
        readonly EventAggregator _events = new EventAggregator();

        public DataProvidersTests()
        {
            // The second argument of true makes the container thread-safe; both assembly catalogs
            // have to be present for the data providers to resolve their diagnostics imports.
            _container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(EntitiesParserProvider).Assembly),
                new AssemblyCatalog(typeof(LogDbFactory).Assembly)), true);
            // Registers the test's aggregator as the IEventAggregator export, so providers that
            // import it publish to the same instance the error test subscribes to.
            _container.ComposeExportedValue<IEventAggregator>(_events);
        }

        public void Dispose() => _container.Dispose();

        /// <summary>
        /// GetExportedValue throws when there is no export, or more than one, for T, so every Get
        /// also checks that the composition has exactly one.
        /// </summary>
        T Get<T>() => _container.GetExportedValue<T>();

        /// <summary>
        /// A hand-built table entry that carries both the step index and the value the filters
        /// return.
        /// </summary>
        sealed class Step : IQuantisedItem, IQuantisedDoubleValue
        {
            public Step(int index, double value) { Index = index; Value = value; }
            public int Index { get; }
            public short GarsanixValue => (short)(Value * 10);
            public double Value { get; }
        }

        /// <summary>Hands the raw short on as the value.</summary>
        sealed class Raw : IGarsanixValueToDoubleConverter
        {
            public int GarsanixMin { get; set; }
            public int GarsanixMax { get; set; }
            /// <summary>
            /// The short is handed back unchanged, so the blob tests can assert on the raw
            /// sign-extended and shifted numbers.
            /// </summary>
            public double Convert(short value) => value;
        }

        /// <summary>
        /// Creates an entity whose (object, method) pair is the address the entity index uses as
        /// its key.
        /// </summary>
        static T Entity<T>(uint objectNumber, uint methodNumber) where T : EntityBase, new() =>
            new T { ObjectNumber = objectNumber, MethodNumber = methodNumber };

        [Fact]
        public void Copied_eq_is_pasted_back_as_the_same_groups_with_their_values_addresses_and_bindings()
        {
            var frequency = new BellFrequencyOutput { ObjectNumber = 40, MethodNumber = 1, LayerNumber = 2, InboundBinding = new InboundBindingkHz(), OutboundBinding = new OutboundBindingkHz() };
            var gain = new BellGainOutput { ObjectNumber = 40, MethodNumber = 2, InboundBinding = new InboundBindingDecibels(), OutboundBinding = new OutboundBindingDecibels() };
            var width = new BellWidthOutput { ObjectNumber = 40, MethodNumber = 3, InboundBinding = new InboundBindingLog(), OutboundBinding = new OutboundBindingLog() };
            frequency.Value = 1.25;
            gain.Value = -3.5;
            width.Value = 0.7;
            var copied = new List<EntityGroupBase>
            {
                new BellEqParameters(3, new List<EntityBase> { frequency, gain, width }),
                new BellEqParameters(4, new List<EntityBase> { new BellGainOutput { ObjectNumber = 41, MethodNumber = 2, InboundBinding = new InboundBindingDecibels(), OutboundBinding = new OutboundBindingDecibels() } }),
            };
            var serializer = Get<IGroupedEntitiesSerializerProvider>();

            var stream = serializer.Serialize(copied);
            // Rewinds the stream so Deserialize reads from its start rather than from where
            // writing ended.
            stream.Position = 0;
            var pasted = Get<IGroupedEntitiesSerializerProvider>().Deserialize(stream);

            // The group indexes 3 and 4 survive the round trip, which shows that groups keep their
            // identity as well as their order.
            Assert.Equal(new[] { 3, 4 }, pasted.Cast<BellEqParameters>().Select(p => p.Index));
            var values = pasted[0].Values;
            var f = Assert.IsType<BellFrequencyOutput>(values[0]);
            var g = Assert.IsType<BellGainOutput>(values[1]);
            var w = Assert.IsType<BellWidthOutput>(values[2]);
            Assert.Equal((1.25, -3.5, 0.7), (f.Value, g.Value, w.Value));
            // Object, method and layer numbers all come back, so a pasted value addresses the same
            // device parameter.
            Assert.Equal((40u, 1u, (ushort)2), (f.ObjectNumber, f.MethodNumber, f.LayerNumber));
            Assert.Equal(new uint[] { 1, 2, 3 }, values.Select(v => v.MethodNumber));
            Assert.IsType<OutboundBindingDecibels>(g.OutboundBinding);
            Assert.IsType<InboundBindingLog>(w.InboundBinding);
            Assert.Equal(41u, Assert.IsType<BellGainOutput>(pasted[1].Values.Single()).ObjectNumber);
        }

        [Fact]
        public void Nearest_quantised_step_follows_the_policy_and_clamps_to_the_table()
        {
            // Three steps at 0, 0.5 and 1.0. Inputs outside that range clamp to the nearest end
            // whatever the policy.
            var table = new IQuantisedItem[] { new Step(0, 0), new Step(1, 0.5), new Step(2, 1.0) };
            var factory = Get<IFindNearestQuantisedDoubleValueProviderFactory>();
            var above = factory.Create(FindNearestQuantisedValuePolicy.EqualOrJustAbove, table);
            var below = factory.Create(FindNearestQuantisedValuePolicy.EqualOrJustBelow, table);
            var closest = factory.Create(FindNearestQuantisedValuePolicy.EqualOrClosest, table);

            // EqualOrJustAbove moves 0.3 up to 0.5, keeps an exact 0.5, and clamps -7 to 0.0 and 7
            // to 1.0.
            Assert.Equal(new[] { 0.5, 0.5, 0.0, 1.0 }, new[] { 0.3, 0.5, -7, 7 }.Select(v => above.Parse(v).Value));
            Assert.Equal(new[] { 0.0, 0.0, 1.0 }, new[] { 0.3, -7, 7 }.Select(v => below.Parse(v).Value));
            // With EqualOrClosest, 0.2 goes to 0 and 0.8 goes to 1.0, and the tie at 0.25 resolves
            // upward to 0.5.
            Assert.Equal(new[] { 0.0, 0.5, 1.0, 0.0, 1.0 }, new[] { 0.2, 0.25, 0.8, -7, 7 }.Select(v => closest.Parse(v).Value));
            Assert.Throws<ArgumentNullException>(() => factory.Create(FindNearestQuantisedValuePolicy.EqualOrClosest, null));
        }

        [Fact]
        public void Entity_index_refuses_repeated_addresses_and_names_the_requested_addresses_it_lacks()
        {
            // The keys [1,1] and [7,3] each appear twice, yet the exception data lists each of
            // them only once.
            var duplicate = Assert.Throws<ArgumentException>(() => new EntitiesParserProvider(new EntityBase[]
            {
                Entity<Wink>(1, 1), Entity<Wink>(1, 2), Entity<Wink>(1, 1), Entity<Wink>(7, 3), Entity<Wink>(7, 3),
            }));
            Assert.Equal("Duplicate (object, method) keys: [1,1], [7,3]", duplicate.Data["SuspectEntitiesExceptionDataKey"]);

            var a = Entity<Wink>(1, 1);
            var b = Entity<Wink>(2, 5);
            var index = new EntitiesParserProvider(new EntityBase[] { a, b, Entity<Wink>(3, 1) });
            // Select returns only the requested entities and leaves (3,1) out; the result is
            // sorted here because the test does not rely on the order of the returned entities.
            Assert.Equal(new EntityBase[] { a, b }, index.Select(new List<EntityId> { new EntityId { ObjectNumber = 2, MethodNumber = 5 }, new EntityId { ObjectNumber = 1, MethodNumber = 1 } }).OrderBy(e => e.ObjectNumber));

            var missing = Assert.Throws<InvalidOperationException>(() => index.Select(new List<EntityId>
            {
                new EntityId { ObjectNumber = 1, MethodNumber = 1 }, new EntityId { ObjectNumber = 9, MethodNumber = 9 },
            }));
            // Only the address that is absent, (9, 9), goes into the exception data, not the (1,
            // 1) that was found.
            Assert.Equal("Fewer entities found than requested.", missing.Message);
            Assert.Equal("(Object, method): (9, 9)", missing.Data["SuspectEntitiesExceptionDataKey"]);
        }

        [Fact]
        public void Log_blob_skips_the_header_indexes_last_to_first_reports_markers_and_sign_extends_before_the_shift()
        {
            var blobs = Get<IBlobArrayToParameterArrayProvider>();
            var found = new List<string>();
            var count = -1;

            // The first two header bytes are skipped, which leaves five data bytes and a count of
            // 5. Indexes run from last to first, so 0x01 becomes index 4, and with a header shift
            // of 2 each byte is sign-extended before the shift: 0x80 is -128, giving -512; 0x7F
            // gives 508; 0xC0 is -64, giving -256. The byte 0x55 equals the marker, so it is
            // reported as a marker.
            blobs.Parse(new byte[] { 1, 2, 0x01, 0x80, 0x7F, 0x55, 0xC0 }, 0x55, new Raw(), c => count = c,
                (i, v) => found.Add($"{i}={v}"), i => found.Add($"{i}=marker"));

            Assert.Equal(5, count);
            Assert.Equal(new[] { "4=4", "3=-512", "2=508", "1=marker", "0=-256" }, found);

            found.Clear();
            // A blob made only of its header raises no callback at all, not even the count.
            blobs.Parse(new byte[] { 1, 2 }, 0, new Raw(), c => found.Add("count"), (i, v) => found.Add("value"), i => found.Add("marker"));
            // Even with a marker argument of 0, a zero data byte is reported as the value 0=0 and
            // not as a marker.
            blobs.Parse(new byte[] { 1, 2, 0 }, 0, new Raw(), c => found.Add("count"), (i, v) => found.Add($"{i}={v}"), i => found.Add("marker"));
            Assert.Equal(new[] { "count", "0=0" }, found);
        }

        [Fact]
        public void Log_blob_with_a_default_type_or_no_shift_is_reported_as_an_error_and_not_parsed()
        {
            var errors = new List<LogInformation>();
            // Parse failures surface only as InsertErrorEvent on the shared aggregator, so the
            // test records them from there.
            _events.GetEvent<InsertErrorEvent>().Subscribe(errors.Add);
            var blobs = Get<IBlobArrayToParameterArrayProvider>();
            var calls = 0;

            // A type byte of 48 is refused, and the error details contain a hex dump of the whole
            // blob, "30 02 10 20".
            blobs.Parse(new byte[] { 48, 2, 0x10, 0x20 }, 0, new Raw(), c => calls++, (i, v) => calls++, i => calls++);
            // A shift byte of 0 is refused as well. Neither refused blob reaches the count, value
            // or marker callbacks.
            blobs.Parse(new byte[] { 1, 0, 0x10, 0x20 }, 0, new Raw(), c => calls++, (i, v) => calls++, i => calls++);

            Assert.Equal(0, calls);
            Assert.Equal(2, errors.Count);
            Assert.All(errors, e => Assert.Equal("Cannot parse the blob.", e.Title));
            Assert.Contains("30 02 10 20", errors[0].Details);
        }

        [Fact]
        public void Device_model_of_an_unknown_model_and_interface_is_refused_naming_both()
        {
            var models = Get<IDeviceModelFactory>();

            var ex = Assert.Throws<DeviceNotSupportedException>(() => models.Create(9999, 3, false));
            // Both the model number and the interface number are stored in the exception data so
            // the refusal can be traced to them.
            Assert.Equal((9999, 3), (ex.Data["ModelNumberDataKey"], ex.Data["InterfaceNumberDataKey"]));
            var limits = Assert.Throws<DeviceNotSupportedException>(() => models.FetchEntityValueLimits(9999, 3));
            Assert.Equal(9999, limits.Data["ModelNumberDataKey"]);
        }

        [Fact]
        public void Layer_model_of_a_channel_absent_from_the_index_is_refused_the_same_way_once_the_index_is_cached()
        {
            var layers = Get<ILayerModelFactory>();

            // The first attempt loads the index and the second runs against the cached copy; both
            // must fail in the same way and carry the same data.
            foreach (var attempt in new[] { "first", "cached" })
            {
                var ex = Assert.Throws<ResourceException>(() => layers.Fetch(3548, 2, 99, 1));
                Assert.Equal((3548, 2, 99, 1), (ex.Data["ModelNumberDataKey"], ex.Data["InterfaceNumberDataKey"], ex.Data["ChannelNumberDataKey"], ex.Data["LayerNumberDataKey"]));
            }
        }
    }
}
