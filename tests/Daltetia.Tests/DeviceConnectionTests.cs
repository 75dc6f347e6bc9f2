/*
 * Tests which discovered devices the connection watcher asks the physical discovery service to
 * connect, given the session's green, amber and red handle lists and the connection mode. Fake
 * discovery, session and supervisor parts are put into one MEF container with the real watcher and
 * supervisors. Each test fills the lists, the discovered devices and the attached devices first,
 * then resolves the watcher. Arrivals, losses and session changes come after that, and each test
 * checks the handles recorded in Discovery.Dialled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.Session;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>J6/J7 (036): which discovered devices the connection watcher dials, from the session's green/amber/red lists.</summary>
    [Collection(DeviceSupervisionCollection.Name)]
    public sealed class DeviceConnectionTests : IDisposable
    {
        /// <summary>
        /// Discovered device with fixed answers, told apart by its handle only; two instances with
        /// the same handle stand for one device heard twice.
        /// </summary>
        sealed class Found : IDeviceDiscoveredInfo
        {
            public Found(uint handle) => DeviceHandle = handle;
            public DeviceArchitecture Architecture => default;
            public uint DeviceHandle { get; }
            public string DeviceName => "amp" + DeviceHandle;
            public int FirmwareVersion => 1;
            public int InputChannelCount => 4;
            public int InterfaceNo => 1;
            public int ReportedInterfaceNo => 1;
            public bool IsAuthenticated => true;
            public bool IsDanteInstalled => false;
            public int ModelNo => 1201;
            public string OemBrandId => "";
            public string OemBrandName => "";
            public string OemModelName => "Amp";
            public int OutputChannelCount => 4;
            public IPAddress LocalIpAddress => IPAddress.Loopback;
            public int Port => 3039;
            /// <summary>
            /// Settable so a test can set it; the start-up test sets it on handle 4, whose binding
            /// that test expects to be treated as gone.
            /// </summary>
            public DateTime? LastSeen { get; set; }
            public Task<bool> IsOnNetwork(IPAddress nic, CancellationToken ct) => Task.FromResult(true);
            public ObservedNetwork GetObservedNetwork() => ObservedNetwork.Unknown;
            public IReadOnlyList<IPAddress> OtherArrivalAdapters => new IPAddress[0];
            public bool IsChosenAdapter => false;
            public bool IsUnresolvable => false;
        }

        /// <summary>The physical discovery service (by the name App.config gives): it keeps what it is asked to connect.</summary>
        [Export(typeof(IDeviceDiscoveryService))]
        [DeviceDiscoveryServiceMetaData("garsanix.physical.device.discovery.retail.almevio", false)]
        [PartCreationPolicy(CreationPolicy.Shared)]
        sealed class Discovery : IDeviceDiscoveryService
        {
            /// <summary>
            /// Every device a test has announced through Arrive or added directly; the watcher's
            /// start-up pass reads it through DiscoveredDevices.
            /// </summary>
            public readonly List<IDeviceDiscoveredInfo> Devices = new List<IDeviceDiscoveredInfo>();
            /// <summary>
            /// Handles in the order they were requested; the last test checks this order without
            /// sorting.
            /// </summary>
            public readonly List<uint> Dialled = new List<uint>();
            public void Start() { }
            public void Stop() { }
            public Task<Dictionary<IDeviceInfo, bool>> RequestConnection(IEnumerable<IDeviceInfo> devices)
            {
                // Materialised once, so the recorded handles and the returned dictionary come from
                // a single pass over the input.
                var list = devices.ToList();
                // The lock keeps concurrent requests from interleaving their AddRange calls.
                lock (Dialled) Dialled.AddRange(list.Select(d => d.DeviceHandle));
                // Every requested device is reported as connected.
                return Task.FromResult(list.ToDictionary(d => d, d => true));
            }
            public void Close(uint handle) { }
            public ReadOnlyCollection<IDeviceDiscoveredInfo> DiscoveredDevices() => Devices.AsReadOnly();
            /// <summary>
            /// The device is added before DeviceFound is raised, so a handler that lists
            /// DiscoveredDevices already sees it.
            /// </summary>
            public void Arrive(Found f) { Devices.Add(f); DeviceFound?.Invoke(this, f); }
            /// <summary>
            /// Raises the event but keeps the device in Devices.
            /// </summary>
            public void Lose(Found f) => DeviceLost?.Invoke(this, f);
            public event EventHandler<IDeviceDiscoveredInfo> DeviceFound;
            public event EventHandler<IDeviceDiscoveredInfo> DeviceLost;
            public event EventHandler<DeviceConnectedEventArgs> DeviceConnected;
            public event EventHandler Started;
            public event EventHandler Stopped;
            public bool IsRunning => true;
        }

        sealed class ConnectionLists : IDeviceConnectionSessionInfo
        {
            public List<uint> Green = new List<uint>(), Amber = new List<uint>(), Red = new List<uint>();
            public void AddAmberItems(List<uint> list) => Amber.AddRange(list);
            public void AddGreenItems(List<uint> list) => Green.AddRange(list);
            public void AddRedItems(List<uint> list) => Red.AddRange(list);
            public DefaultConnectionMode ConnectionMode { get; set; }
            /// <summary>
            /// Copies the lists into arrays, so later Add calls leave a snapshot that was already
            /// taken unchanged.
            /// </summary>
            public DeviceConnectionSnapshot GetSnapshot() => new DeviceConnectionSnapshot(ConnectionMode, Green.ToArray(), Amber.ToArray(), Red.ToArray());
        }

        [Export(typeof(IDeviceConnectionSessionInfoProvider))]
        sealed class Session : IDeviceConnectionSessionInfoProvider
        {
            public readonly ConnectionLists Info = new ConnectionLists();
            public IDeviceConnectionSessionInfo Fetch() => Info;
            /// <summary>
            /// A property rather than an event, so a test can invoke the handler the watcher
            /// installed.
            /// </summary>
            public EventHandler<IDeviceConnectionSessionInfo> SessionChanged { get; set; }
        }

        /// <summary>An attached device, available or not.</summary>
        sealed class Attached : IDevice
        {
            /// <summary>
            /// The device is ready and connected exactly when it is not unavailable.
            /// </summary>
            public Attached(uint handle, bool unavailable) { DeviceInfo = new Found(handle); IsUnavailable = unavailable; }
            public IDeviceInfo DeviceInfo { get; }
            public IConnection Connection => null;
            public IDeviceModelLayout Layout => null;
            public bool IsReady => !IsUnavailable;
            public bool IsConnected() => !IsUnavailable;
            public bool IsUnavailable { get; }
            public bool RequiresFirmwareUpdate => false;
            public WorstAlarmSeverity WorstAlarmSeverity => default;
            public WorstAlarmReason WorstAlarmReason => default;
            public event EventHandler<EventArgs> Ready, Unavailable, Terminated;
            public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
            public event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent;
            public void Terminate() { }
            public void CallWhenReady(Action action) { }
            /// <summary>
            /// Simulates a lost connection by raising DeviceDisconnected with this device's handle.
            /// </summary>
            public void Drop() => DeviceDisconnected?.Invoke(this, new DeviceDisconnectedEventArgs("dropped", DeviceInfo.DeviceHandle));
        }

        /// <summary>
        /// Stands in for the physical supervisor and reports a fixed list of attached devices.
        /// </summary>
        sealed class Supervisor : IDeviceSupervisorProvider
        {
            public List<IDevice> Devices = new List<IDevice>();
            public List<IDevice> DevicesCopy => Devices.ToList();
            public bool AnyDevices => Devices.Any();
            public void Start() { }
            public void Stop() { }
            public void Terminate(uint handle) { }
            public event EventHandler<NewDeviceFoundEventArgs> NewDeviceFound;
            public event EventHandler<NewFallbackDeviceFoundEventArgs> NewFallbackDeviceFound;
            public event EventHandler<TerminateDeviceEventArgs> TerminateDevice;
            public event EventHandler<ConnectionRejectedEventArgs> ConnectionRejected;
            public event EventHandler<FirmwareUpdateRequiredEventArgs> FirmwareUpdateRequired;
        }

        /// <summary>
        /// The watcher type is loaded by name, and the true argument makes a missing type throw
        /// instead of yielding null.
        /// </summary>
        readonly CompositionContainer _container = new CompositionContainer(new TypeCatalog(
            typeof(AvailableDeviceSupervisor), typeof(AttachedDeviceSupervisors), typeof(Discovery), typeof(Session),
            typeof(AttachedDeviceSupervisors).Assembly.GetType("Daltetia.Host.Infrastructure.DeviceConnectionWatcher", true)));

        Discovery Net => (Discovery)_container.GetExportedValue<IDeviceDiscoveryService>();
        /// <summary>
        /// Returns the same ConnectionLists instance for the whole test, because Info is readonly
        /// on the exported Session.
        /// </summary>
        ConnectionLists Lists => ((Session)_container.GetExportedValue<IDeviceConnectionSessionInfoProvider>()).Info;

        public void Dispose() => _container.Dispose();

        // Handles: 1 green, 2 amber, 3 red, 4 green and red, 5 on no list.
        [Theory]
        [InlineData(DefaultConnectionMode.AmberFirst, new uint[] { 1, 4 })]
        [InlineData(DefaultConnectionMode.GreenByDefault, new uint[] { 1, 4, 5 })]
        public void Arrivals_are_dialled_when_green_and_unlisted_ones_only_under_green_by_default(DefaultConnectionMode mode, uint[] dialled)
        {
            // The lists and the mode are set before the watcher is resolved, so it sees them from
            // the start.
            var lists = Lists;
            lists.ConnectionMode = mode;
            lists.AddGreenItems(new List<uint> { 1, 4 });
            lists.AddAmberItems(new List<uint> { 2 });
            lists.AddRedItems(new List<uint> { 3, 4 });
            // Resolving the watcher subscribes it before any arrival, so all five arrivals reach
            // it.
            _container.GetExportedValue<IDeviceConnectionWatcher>();

            for (uint h = 1; h <= 5; h++)
                Net.Arrive(new Found(h));

            // AmberFirst dials 1 and 4, since green is enough even when red also lists 4.
            // GreenByDefault adds 5, which is on no list. Amber 2 and red 3 are never dialled.
            Assert.Equal(dialled, Net.Dialled.OrderBy(h => h));
        }

        [Fact]
        public void A_device_made_green_in_the_session_is_dialled_when_the_session_changes()
        {
            // Handle 7 is discovered but on no list, and the mode is left at its default, so
            // start-up dials nothing.
            Net.Devices.Add(new Found(7));
            _container.GetExportedValue<IDeviceConnectionWatcher>();
            Assert.Empty(Net.Dialled);

            Lists.AddGreenItems(new List<uint> { 7 });
            var session = _container.GetExportedValue<IDeviceConnectionSessionInfoProvider>();
            // Raises the change through the handler the watcher installed, passing the now-updated
            // lists.
            session.SessionChanged?.Invoke(session, session.Fetch());

            Assert.Equal(new uint[] { 7 }, Net.Dialled);
        }

        [Fact]
        public void At_start_green_devices_not_attached_are_dialled_once_and_gone_bindings_are_skipped()
        {
            Lists.AddGreenItems(new List<uint> { 1, 2, 3, 4 });
            // Handle 1 is heard twice, and handle 4 is marked with LastSeen.
            Net.Devices.AddRange(new IDeviceDiscoveredInfo[] { new Found(1), new Found(1), new Found(2), new Found(3), new Found(4) { LastSeen = DateTime.Now } });
            // Attached before the watcher exists, so its start-up pass sees these devices.
            Attach(new Attached(2, unavailable: false), new Attached(3, unavailable: true));

            _container.GetExportedValue<IDeviceConnectionWatcher>();

            // 1 once though heard twice; 2 is attached; 3 is attached though unavailable; 4's binding is gone.
            Assert.Equal(new uint[] { 1 }, Net.Dialled.OrderBy(h => h));
        }

        [Fact]
        public void Connected_devices_are_dialled_again_on_arrival_only_once_their_connection_dropped_or_they_were_lost()
        {
            Lists.ConnectionMode = DefaultConnectionMode.GreenByDefault;
            var unavailable = new Attached(3, unavailable: true);
            // Handle 3 is attached but unavailable.
            Attach(unavailable);
            _container.GetExportedValue<IDeviceConnectionWatcher>();
            // Handle 5 has no attached device, so it is dialled: Dialled = [5].
            Net.Arrive(new Found(5));

            // 3 is unavailable until authenticated, 5 connected but not (yet) built: neither is dialled again.
            Net.Arrive(new Found(3));
            // Handle 5 was dialled already and never built or lost, so it is not dialled again.
            Net.Arrive(new Found(5));
            Assert.Equal(new uint[] { 5 }, Net.Dialled);

            // After the drop, the next arrival of 3 is dialled: [5, 3].
            unavailable.Drop();
            Net.Arrive(new Found(3));
            // After the loss, 5's next arrival is dialled again: [5, 3, 5].
            Net.Lose(new Found(5));
            Net.Arrive(new Found(5));
            Assert.Equal(new uint[] { 5, 3, 5 }, Net.Dialled);
        }

        /// <summary>
        /// Puts a Supervisor holding these devices into Physical on the container's
        /// AttachedDeviceSupervisors, using reflection.
        /// </summary>
        void Attach(params IDevice[] devices) =>
            typeof(AttachedDeviceSupervisors).GetProperty(nameof(AttachedDeviceSupervisors.Physical))
                .SetValue(_container.GetExportedValue<AttachedDeviceSupervisors>(), new Supervisor { Devices = devices.ToList() });
    }
}
