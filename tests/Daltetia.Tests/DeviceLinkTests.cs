using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Daltetia.Data;
using Daltetia.Diagnostics;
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
    /// J6 and J9 with the Host's catalogs and the shipped 3548/2 data: the physical supervisor starts the discovery service
    /// named in App.config, a device listed for the stand-in as model 3548, interface 2 is found, connected, built by 022's
    /// model factory and synchronised; then the OEM password it holds is refused (no device passwords ship), so it stays
    /// not ready. A Wink (locate) set on it still goes out to the device.
    /// </summary>
    [Collection(DeviceSupervisionCollection.Name)]
    public sealed class DeviceLinkTests : IClassFixture<DeviceLinkTests.Link>
    {
        const string DeviceName = "locate-me";

        static CompositionContainer Compose()
        {
            var container = new CompositionContainer(HostCatalog.Create(), true);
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
            /// <summary>Synchronised, then refused for its OEM password.</summary>
            public bool Synced, Refused;
            public SecurityException Refusal;

            public Link()
            {
                // test.sh builds the native link's stand-in beside the test assemblies; xunit runs them from a shadow copy (removed after the run).
                var native = Path.Combine(Path.GetDirectoryName(typeof(Almevio.NET.AlmeVio).Assembly.Location), "libAlmevioNative.so");
                if (!File.Exists(native)) File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libAlmevioNative.so"), native);
                Environment.SetEnvironmentVariable("ALMEVIO_DEVICES", DeviceName + "@127.0.0.3,model=3548,interface=2,firmware=5,password=abc");
                Environment.SetEnvironmentVariable("ALMEVIO_ANNOUNCE_MS", "200");
                Container.GetExportedValue<IEventAggregator>().GetEvent<InsertExceptionEvent>()
                    .Subscribe(e => { if (e.Exception is SecurityException x) Refusal = x; }, ThreadOption.PublisherThread, true);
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
                Synced = Within(10000, () => !((IDeviceSynchronizable)Device).IsSynchronizing);
                Refused = Within(10000, () => Device.IsUnavailable);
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
        public void A_listed_3548_is_built_and_synchronised_then_refused_for_its_OEM_password()
        {
            Assert.NotNull(_link.Found);
            Assert.Equal("127.0.0.3", _link.Found.LocalIpAddress.ToString());
            Assert.Equal(3548, _link.Found.ModelNo);
            Assert.True(_link.Connected?.Values.Single(), "RequestConnection did not connect");
            Assert.NotNull(_link.Device);
            Assert.Equal(_link.Found.DeviceHandle, _link.Device.DeviceInfo.DeviceHandle);
            Assert.Equal(4, _link.Device.Layout.InputChannels.Count);
            Assert.Equal(8, _link.Device.Layout.OutputDsps.Count);
            Assert.True(_link.Synced, "not synchronised");
            Assert.Same(_link.Device, Assert.Single(_link.Supervisor.DevicesCopy));

            Assert.True(_link.Refused, "no verdict on the OEM password");
            Assert.False(_link.Device.IsReady);
            Assert.False(_link.Device.DeviceInfo.IsAuthenticated);
            // The password the device holds (abc) reached the check, against no known passwords.
            Assert.Equal("3", _link.Refusal?.Data["PasswordLength"]);
            Assert.Equal("0", _link.Refusal.Data["KnownOemPasswordCount"]);
        }

        [Fact]
        public void A_wink_set_on_the_device_reaches_it_and_reads_back()
        {
            Assert.True(_link.Synced, "the device never synchronised");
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

        /// <summary>The first sync's audit whose fetch request throws still ends: it times out and leaves the endpoint.</summary>
        [Fact]
        public void The_sync_auditor_times_out_and_unsubscribes_when_its_fetch_request_throws()
        {
            Assert.True(_link.Synced, "the device never came up");
            var endpoint = _link.Device.Connection;
            var io = endpoint.GetType().Assembly;
            var auditorType = io.GetType("Daltetia.IO.Providers.SynchronisationAuditorProvider", true);
            var itemType = io.GetType("Daltetia.IO.Providers.SyncTrackingItem", true);
            var wink = _link.Device.Layout.AllEntities.OfType<Wink>().First();
            Action request = () => throw new InvalidOperationException("the connection is closed");

            var auditor = (IDisposable)Activator.CreateInstance(auditorType);
            var timedOut = new ManualResetEventSlim();
            auditorType.GetEvent("TimedOut").AddEventHandler(auditor, new EventHandler<TimeOutEventArgs>((s, e) => timedOut.Set()));
            var items = Array.CreateInstance(itemType, 1);
            items.SetValue(Activator.CreateInstance(itemType, wink.ObjectNumber, wink.MethodNumber), 0);

            auditorType.GetMethod("Start").Invoke(auditor, new object[] { endpoint, items, TimeSpan.FromSeconds(1), request });

            Assert.True(timedOut.Wait(10000), "the audit never ended");
            Assert.Null(auditorType.GetField("_endPoint", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(auditor));
            auditor.Dispose();
        }

        /// <summary>The refresh's auditor, given the same entity twice (one object and method pair), still hears the answer.</summary>
        [Fact]
        public void The_refresh_auditor_completes_when_an_item_is_tracked_twice()
        {
            Assert.True(_link.Synced, "the device never came up");
            var endpoint = _link.Device.Connection;
            var io = endpoint.GetType().Assembly;
            var auditorType = io.GetType("Daltetia.IO.Providers.SynchronisationAuditorProviderWithLocks", true);
            var itemType = io.GetType("Daltetia.IO.Providers.SyncTrackingItem", true);
            var wink = _link.Device.Layout.AllEntities.OfType<Wink>().First();
            var fetch = endpoint.GetType().GetMethod("FetchState");
            Action request = () => fetch.Invoke(endpoint, new object[] { wink.ObjectNumber, wink.MethodNumber, wink.MethodDataType, (ushort)0 });

            var auditor = (IDisposable)Activator.CreateInstance(auditorType, new object[] { null });
            var outcome = new TaskCompletionSource<bool>();
            auditorType.GetEvent("Synchronized").AddEventHandler(auditor, new EventHandler<SynchronizedEventArgs>((s, e) => outcome.TrySetResult(true)));
            auditorType.GetEvent("TimedOut").AddEventHandler(auditor, new EventHandler<TimeOutEventArgs>((s, e) => outcome.TrySetResult(false)));
            var items = Array.CreateInstance(itemType, 2);
            for (var i = 0; i < 2; i++)
                items.SetValue(Activator.CreateInstance(itemType, wink.ObjectNumber, wink.MethodNumber), i);

            auditorType.GetMethod("Start").Invoke(auditor, new object[] { endpoint, items, TimeSpan.FromSeconds(2), request });

            Assert.True(outcome.Task.Wait(10000), "neither synchronised nor timed out");
            Assert.True(outcome.Task.Result, "timed out");
            auditor.Dispose();
        }

        /// <summary>The older entity synchroniser, disposed after its sync completes, disposes the auditor it started.</summary>
        [Fact]
        public void The_entity_syncroniser_disposes_its_auditor_with_itself()
        {
            Assert.True(_link.Synced, "the device never came up");
            var io = _link.Device.Connection.GetType().Assembly;
            var syncroniserType = io.GetType("Daltetia.IO.Providers.EntitySyncroniser", true);
            var wink = _link.Device.Layout.AllEntities.OfType<Wink>().First();
            var syncroniser = (IEntitySynchroniser)Activator.CreateInstance(syncroniserType, BindingFlags.Public | BindingFlags.Instance, null,
                new object[] { new EntityBase[] { wink }, TimeSpan.FromSeconds(2) }, null);
            var done = new ManualResetEventSlim();
            syncroniser.Completed += (s, e) => done.Set();

            syncroniser.Start();

            Assert.True(done.Wait(10000), "no answer from the device");
            var auditor = syncroniserType.GetField("_sap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(syncroniser);
            ((IDisposable)syncroniser).Dispose();
            Assert.True((bool)auditor.GetType().GetField("_isDisposed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(auditor));
        }

        [Fact]
        public void A_second_discovery_start_in_the_process_is_refused()
        {
            Assert.NotNull(_link.Found);
            using (var second = Compose())
                Assert.Throws<ExternalException>(() => Supervisor(second).Start());
        }
    }

    /// <summary>
    /// 010's connection wrapper (DeviceConnectionModel.cs) over details that outlive it: once disposed, its collection must not
    /// disconnect the details again, which would end the connection they were given since.
    /// </summary>
    public sealed class DeviceConnectionWrapperTests
    {
        sealed class Details : Almevio.NET.IDeviceConnectionDetails
        {
            public int Connects, Disconnects;
            public byte[] DestinationDeviceIpAddressBytes { get; set; }
            public byte[] DeviceIpAddressBytes { get; set; }
            public int PortNumber { get; set; }
            public int GarsanixHandle { get; set; }
            public byte DdpVersion { get; set; }
            public int ModelNumber { get; set; }
            public int FirmwareVersion { get; set; }
            public int GarsanixProtocolType { get; set; }
            public int InterfaceVersion { get; set; }
            public int LindexType { get; set; }
            public string HostName { get; set; }
            public string NetBiosName { get; set; }
            public string DeviceName { get; set; }
            public string ModelName { get; set; }
            public void Connect(Almevio.NET.IParameterCallback p, Almevio.NET.IDisconnectCallback d, Almevio.NET.IHeartbeatCallback h = null, int retryCount = 3) => Connects++;
            public void Connect(Almevio.NET.IParameterCallback p, Almevio.NET.IDisconnectCallback d, Almevio.NET.ICompletionCallback c, Almevio.NET.IHeartbeatCallback h = null) => Connects++;
            public void Disconnect() => Interlocked.Increment(ref Disconnects);
            public bool Equals(Almevio.NET.IDeviceConnectionDetails other) => ReferenceEquals(this, other);
        }

        [Fact]
        public void A_disposed_connection_collected_later_leaves_the_details_next_connection_alone()
        {
            var details = new Details();
            // Made and disposed on a thread of its own, so nothing on this stack keeps the wrapper alive.
            var first = new Thread(() => new Almevio.NET.DeviceConnection(details).Dispose());
            first.Start();
            first.Join();
            details.Connect(null, null, (Almevio.NET.ICompletionCallback)null);

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Assert.Equal(1, details.Connects);
            Assert.Equal(1, details.Disconnects);
        }
    }
}
