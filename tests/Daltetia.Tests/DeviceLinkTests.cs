using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Daltetia.Data;
using Daltetia.IO;
using Daltetia.IO.Providers;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// Device tests that run one at a time: MEF builds the views of 001's supervisor/discovery metadata with Reflection.Emit,
    /// which Mono does not allow from two threads at once, and the native link allows one live discovery service per process.
    /// </summary>
    [CollectionDefinition(Name)]
    public sealed class DeviceSupervisionCollection
    {
        public const string Name = "Device supervision";
    }

    /// <summary>
    /// J6 and J9 through 015 as the Host composes it: the physical supervisor starts the discovery service named in
    /// App.config, a device listed for the stand-in is found, connected and built, and a Wink (locate) set on it goes
    /// out to the device.
    /// </summary>
    [Collection(DeviceSupervisionCollection.Name)]
    public sealed class DeviceLinkTests : IClassFixture<DeviceLinkTests.Link>
    {
        const string DeviceName = "locate-me";

        /// <summary>The model data the tree lacks: the four special entities, three Winks and three device names.</summary>
        [Export(typeof(IDeviceModelFactory))]
        sealed class Models : IDeviceModelFactory
        {
            static T E<T>(uint obj, uint method, uint type) where T : EntityBase, new() => new T { ObjectNumber = obj, MethodNumber = method, MethodDataType = type };

            public IDeviceModelLayout Create(int model, int iface, bool dante)
            {
                var none = new OutboundBindingScalarConvNone();
                var all = new List<EntityBase>();
                EntityBase Special<T>(uint method) where T : EntityBase, new()
                {
                    var e = E<T>(1, method, 1);
                    e.InboundBinding = new InboundBindingScalarConvNone();
                    e.OutboundBinding = none;
                    return e;
                }
                all.Add(Special<GetAll>(20));
                all.Add(Special<GetAllModule>(21));
                all.Add(Special<IdenticalObjectAssignToAll>(22));
                all.Add(Special<OverlayFlush>(23));
                var bools = new OutboundBindingBool();
                for (uint i = 0; i < 3; i++) { var w = E<Wink>(2 + i, 4, 48); w.InboundBinding = new InboundBindingBool(); w.OutboundBinding = bools; all.Add(w); }
                var strings = new OutboundBindingBinaryString();
                for (uint i = 0; i < 3; i++) { var d = E<DevName>(10 + i, 5, 63); d.InboundBinding = new InboundBindingBinaryString(); d.OutboundBinding = strings; all.Add(d); }
                return new Layout(all);
            }

            public IEnumerable<EntityLegalRange> FetchEntityValueLimits(int model, int iface) => new EntityLegalRange[0];
            public IEnumerable<IInterfaceInfo> FetchAllInterfaceInfo() => new[] { new Iface() };
            public IInterfaceInfo FetchInterfaceInfo(int model, int iface) => new Iface();
        }

        sealed class Iface : IInterfaceInfo { public int InterfaceNumber => 3; public int ModelNumber => 1201; public string Remarks => ""; }

        sealed class Layout : IDeviceModelLayout
        {
            public Layout(IReadOnlyList<EntityBase> all) => AllEntities = all;
            public IInterfaceInfo InterfaceInfo => null;
            public IReadOnlyList<IPhysicalInputChannelModel> PhysicalInputChannels => new IPhysicalInputChannelModel[0];
            public IReadOnlyList<IInputChannel> InputChannels => new IInputChannel[0];
            public IReadOnlyList<IOutputDspModel> OutputDsps => new IOutputDspModel[0];
            public IReadOnlyList<EntityBase> UncategorizedEntities => AllEntities;
            public IReadOnlyList<EntityBase> AllEntities { get; }
            public IReadOnlyList<IDevicePreset> Presets => new IDevicePreset[0];
            public DevName DeviceName => null;
            public DeviceIdRackLocation RackLocation => null;
            public DeviceIdRackPosition RackPosition => null;
        }

        [Export(typeof(IDeviceModelLayoutBindingProvider))]
        sealed class Binder : IDeviceModelLayoutBindingProvider
        {
            public void BindDevice(object device, IDeviceModelLayout model) { foreach (var e in model.AllEntities) e.Device = device; }
        }

        [Export(typeof(IDeviceSyncInfoFactory))]
        sealed class Syncs : IDeviceSyncInfoFactory
        {
            public IDeviceLayerSyncInfo Fetch(int model, int iface) => new Sync();
            sealed class Sync : IDeviceLayerSyncInfo
            {
                public string Description => "test";
                public IReadOnlyList<ILayerMemberInfo> LayerMembers => new ILayerMemberInfo[] { new Member() };
                public IReadOnlyList<IPeriodicAssignment> Periodics => new IPeriodicAssignment[0];
            }
            sealed class Member : ILayerMemberInfo { public uint ObjectNumber => 10; public uint MethodNumber => 5; }
        }

        /// <summary>The model's input routing lists (not in the tree); the corrector that runs once the synchronised device writes again asks for them.</summary>
        [Export(typeof(IDeviceInputChannelEnumsProvider))]
        sealed class Enums : IDeviceInputChannelEnumsProvider
        {
            public static int Asked;
            static List<EnumValueItem> Items => new List<EnumValueItem> { new EnumValueItem { Key = "Analogue", Value = 0 } };
            public IEnumerable<InputSourceChannelItem> FetchInputTypeEnumValues(int model) => new[] { new InputSourceChannelItem { ChannelNumber = 1, Items = Items } };
            public IEnumerable<FallOverChannelItem> FetchFallOverEnumValues(int model, int iface)
            {
                Interlocked.Increment(ref Asked);
                return new[] { new FallOverChannelItem { ChannelNumber = 1, Items = Items } };
            }
        }

        [Export(typeof(IModelFirmwareSupported))]
        sealed class Firmware : IModelFirmwareSupported { public bool IsSupported(int model, int firmware) => true; }

        static CompositionContainer Compose()
        {
            Func<string, string, Type> t = (asm, name) => Assembly.Load(asm).GetType(name, true);
            var io = typeof(Daltetia.IO.Providers.RefreshEntitiesProvider).Assembly.GetTypes().Where(x => x.Name != "ModelFirmwareSupported");
            var container = new CompositionContainer(new AggregateCatalog(
                new TypeCatalog(io),
                new TypeCatalog(typeof(Models), typeof(Binder), typeof(Syncs), typeof(Enums), typeof(Firmware), typeof(Daltetia.Security.OemPasswordAutenticationProvider),
                    t("Daltetia.Branding.Providers", "Daltetia.Branding.Providers.OemBrandingInfoProvider"),
                    t("Daltetia.Diagnostics.Providers", "Daltetia.Diagnostics.Providers.AppendDeviceInfoExceptionDataProvider"),
                    typeof(Daltetia.Diagnostics.Providers.PipedGarsanixTraceListener))), CompositionOptions.DisableSilentRejection);
            container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            return container;
        }

        static IDeviceSupervisorProvider Supervisor(CompositionContainer c) =>
            c.GetExports<IDeviceSupervisorProvider, IDeviceSupervisorProviderMetaData>().Single(s => !s.Metadata.IsVirtual).Value;

        static IDeviceDiscoveryService Discovery(CompositionContainer c) =>
            c.GetExports<IDeviceDiscoveryService, IDeviceDiscoveryServiceMetaData>().Single(s => s.Metadata.Name == "garsanix.physical.device.discovery.retail.almevio").Value;

        /// <summary>The device is built and answers on the thread pool, which the whole suite keeps busy (seconds of delay seen): bounds are 10 s.</summary>
        static bool Within(int ms, Func<bool> done)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(ms);
            while (!done() && DateTime.UtcNow < deadline) Thread.Sleep(20);
            return done();
        }

        /// <summary>The one live discovery: started, the listed device found, connected and built (what happened is kept for the tests to check).</summary>
        public sealed class Link : IDisposable
        {
            public readonly CompositionContainer Container = Compose();
            public readonly IDeviceSupervisorProvider Supervisor;
            public IDeviceDiscoveredInfo Found;
            public Dictionary<IDeviceInfo, bool> Connected;
            public IDevice Device;
            /// <summary>Synchronised and writing again (its value correctors, which follow, have run).</summary>
            public bool Synced;

            public Link()
            {
                // test.sh builds the native link's stand-in beside the test assemblies; xunit runs them from a shadow copy (removed after the run).
                var native = Path.Combine(Path.GetDirectoryName(typeof(Almevio.NET.AlmeVio).Assembly.Location), "libAlmevioNative.so");
                if (!File.Exists(native)) File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libAlmevioNative.so"), native);
                Environment.SetEnvironmentVariable("ALMEVIO_DEVICES", DeviceName + "@127.0.0.3,model=1201,interface=3,firmware=5");
                Environment.SetEnvironmentVariable("ALMEVIO_ANNOUNCE_MS", "200");
                Supervisor = DeviceLinkTests.Supervisor(Container);
                var discovery = Discovery(Container);
                var found = new ManualResetEventSlim();
                discovery.DeviceFound += (s, e) => { if (e.DeviceName == DeviceName) { Found = e; found.Set(); } };
                var built = new ManualResetEventSlim();
                Supervisor.NewDeviceFound += (s, e) => { Device = e.Device; built.Set(); };

                Supervisor.Start();
                if (!found.Wait(10000)) return;
                var request = discovery.RequestConnection(new IDeviceInfo[] { Found });
                if (!request.Wait(15000)) return;
                Connected = request.Result;
                if (!built.Wait(10000)) return;
                Synced = Within(10000, () => !((IDeviceSynchronizable)Device).IsSynchronizing && Enums.Asked > 0);
            }

            public void Dispose()
            {
                if (Device != null) Supervisor.Terminate(Device.DeviceInfo.DeviceHandle);
                // Stops the discovery; disposed before the container, whose export provider is closed by the time it disposes parts.
                ((IDisposable)Supervisor).Dispose();
                // MEF closes its export provider before disposing parts; the device's mediator then fails to release its own exports.
                try { Container.Dispose(); } catch (ObjectDisposedException) { }
                Environment.SetEnvironmentVariable("ALMEVIO_DEVICES", null);
                Environment.SetEnvironmentVariable("ALMEVIO_ANNOUNCE_MS", null);
            }
        }

        readonly Link _link;

        public DeviceLinkTests(Link link) => _link = link;

        [Fact]
        public void A_listed_device_is_discovered_connected_and_built_by_the_physical_supervisor()
        {
            Assert.NotNull(_link.Found);
            Assert.Equal("127.0.0.3", _link.Found.LocalIpAddress.ToString());
            Assert.Equal(1201, _link.Found.ModelNo);
            Assert.True(_link.Connected?.Values.Single(), "RequestConnection did not connect");
            Assert.NotNull(_link.Device);
            Assert.Equal(_link.Found.DeviceHandle, _link.Device.DeviceInfo.DeviceHandle);
            Assert.True(_link.Synced, "not synchronised");
            Assert.Same(_link.Device, Assert.Single(_link.Supervisor.DevicesCopy));
        }

        [Fact]
        public void A_wink_set_on_the_device_reaches_it_and_reads_back()
        {
            Assert.True(_link.Synced, "the device never came up");
            var wink = _link.Device.Layout.AllEntities.OfType<Wink>().First();

            foreach (var value in new[] { true, false })
            {
                var refresh = _link.Container.GetExportedValue<IRefreshEntitiesProvider>();
                wink.Value = value;
                var done = new ManualResetEventSlim();
                SynchronizationCompletedEventArgs completed = null;
                refresh.Completed += (s, e) => { completed = e; done.Set(); };

                // Completes only once the device answers with the value it holds.
                refresh.Fill(new EntityBase[] { wink });

                Assert.True(done.Wait(10000), "no answer from the device for " + value);
                Assert.Same(wink, Assert.Single(completed.Items));
                Assert.Equal(value, wink.Value);
            }
        }

        /// <summary>
        /// The first sync's audit: the device answers within the fetch request (the stand-in answers on the caller's thread),
        /// so the auditor must listen before its consumer sends the request. Ten runs, each heard before its timeout.
        /// </summary>
        [Fact]
        public void The_sync_auditor_hears_a_device_that_answers_within_the_fetch_request()
        {
            Assert.True(_link.Synced, "the device never came up");
            var endpoint = _link.Device.Connection;
            var io = endpoint.GetType().Assembly;
            var auditorType = io.GetType("Daltetia.IO.Providers.SynchronisationAuditorProvider", true);
            var itemType = io.GetType("Daltetia.IO.Providers.SyncTrackingItem", true);
            var wink = _link.Device.Layout.AllEntities.OfType<Wink>().First();
            endpoint.GetType().GetMethod("SetState", new[] { typeof(uint), typeof(uint), typeof(uint), typeof(ushort), typeof(short) })
                .Invoke(endpoint, new object[] { wink.ObjectNumber, wink.MethodNumber, wink.MethodDataType, (ushort)0, (short)1 });
            var fetch = endpoint.GetType().GetMethod("FetchState");
            Action request = () => fetch.Invoke(endpoint, new object[] { wink.ObjectNumber, wink.MethodNumber, wink.MethodDataType, (ushort)0 });

            for (var run = 0; run < 10; run++)
            {
                var auditor = (IDisposable)Activator.CreateInstance(auditorType);
                var outcome = new TaskCompletionSource<bool>();
                auditorType.GetEvent("Synchronized").AddEventHandler(auditor, new EventHandler<SynchronizedEventArgs>((s, e) => outcome.TrySetResult(true)));
                auditorType.GetEvent("TimedOut").AddEventHandler(auditor, new EventHandler<TimeOutEventArgs>((s, e) => outcome.TrySetResult(false)));
                var items = Array.CreateInstance(itemType, 1);
                items.SetValue(Activator.CreateInstance(itemType, wink.ObjectNumber, wink.MethodNumber), 0);

                auditorType.GetMethod("Start").Invoke(auditor, new object[] { endpoint, items, TimeSpan.FromSeconds(2), request });

                Assert.True(outcome.Task.Wait(10000) && outcome.Task.Result, "run " + run + ": the answer went unheard");
                auditor.Dispose();
            }
        }

        [Fact]
        public void A_second_discovery_start_in_the_process_is_refused()
        {
            Assert.NotNull(_link.Found);
            using (var second = Compose())
                Assert.Throws<ExternalException>(() => Supervisor(second).Start());
        }
    }
}
