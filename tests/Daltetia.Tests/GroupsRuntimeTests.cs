/*
 * Composes the Host's GroupsRuntime in a MEF container, with fakes for everything around it. The
 * fakes are one ready device with two inputs and a membership controller blob, a layer factory
 * that keeps every layer layout it hands out, and a session of twelve groups. The runtime loads
 * groups from the session and starts ticking the device, writing the blob and the group layer
 * entities. Store edits flow both ways: on to the device, and back into the session objects.
 * Timers are shortened in the constructor, and assertions poll with a bound because ticks run on
 * the thread pool.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Groups.Core;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers.Groups;
using Daltetia.IO;
using Daltetia.Session;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>J17 (036): the session's groups are applied to an attached device's membership blob and group layers by the runtime the Host composes.</summary>
    public sealed class GroupsRuntimeTests : IDisposable
    {
        /// <summary>
        /// Fixed identity for the one device: model 3544, interface 2, the same numbers the layer
        /// fakes report.
        /// </summary>
        sealed class Info : IDeviceInfo
        {
            public DeviceArchitecture Architecture => default;
            public uint DeviceHandle => 255;
            public string DeviceName => "amp";
            public int FirmwareVersion => 1;
            public int InputChannelCount => 2;
            public int InterfaceNo => 2;
            public int ReportedInterfaceNo => 2;
            public bool IsAuthenticated => true;
            public bool IsDanteInstalled => false;
            public int ModelNo => 3544;
            public string OemBrandId => "";
            public string OemBrandName => "";
            public string OemModelName => "Amp";
            public int OutputChannelCount => 2;
        }

        /// <summary>
        /// An input channel that is also its own DSP model, with no EQ, filters, preset or link.
        /// </summary>
        sealed class Input : IInputChannel, IInputDspModel
        {
            public Input(object device, int no) { Device = device; DeviceChannelNo = no; ChannelNo = no; }
            public string LogicalName => "in" + DeviceChannelNo;
            public Guid Id { get; } = Guid.NewGuid();
            public int ChannelNo { get; }
            public int DeviceChannelNo { get; }
            public object Device { get; }
            /// <summary>
            /// A new gain, delay and mute entity is made on every read.
            /// </summary>
            public IReadOnlyList<EntityBase> Values => new EntityBase[] { new InputGain(), new InputDelayTime(), new InputMute() };
            public IReadOnlyList<EntityGroupBase> EqCurveParameters => new EntityGroupBase[0];
            public IReadOnlyList<ISupportedFilter> HighPassFilters => new ISupportedFilter[0];
            public PresetNumber PresetNumber => null;
            public StereoLink StereoLink => null;
        }

        /// <summary>Layer zero of the device: two inputs and the controller blob that holds group membership.</summary>
        sealed class Layout : IDeviceModelLayout
        {
            /// <summary>
            /// Zero-filled at MembershipBlob.Length, so every group starts empty; Bit reads G1's
            /// mask from here.
            /// </summary>
            public readonly ControllerData Blob = new ControllerData { Value = new byte[MembershipBlob.Length] };
            public readonly List<IInputChannel> Inputs = new List<IInputChannel>();
            public IInterfaceInfo InterfaceInfo => null;
            public IReadOnlyList<IPhysicalInputChannelModel> PhysicalInputChannels => null;
            public IReadOnlyList<IInputChannel> InputChannels => Inputs;
            public IReadOnlyList<IOutputDspModel> OutputDsps => null;
            /// <summary>
            /// The blob is the only entity the layout exposes apart from the inputs.
            /// </summary>
            public IReadOnlyList<EntityBase> UncategorizedEntities => new EntityBase[] { Blob };
            public IReadOnlyList<EntityBase> AllEntities => UncategorizedEntities;
            public IReadOnlyList<IDevicePreset> Presets => null;
            public DevName DeviceName => null;
            public DeviceIdRackLocation RackLocation => null;
            public DeviceIdRackPosition RackPosition => null;
        }

        sealed class Auditor : ILayerSynchronisationAuditor
        {
            public Task<bool> Execute(TimeSpan t) => Task.FromResult(true);
            /// <summary>
            /// Reports synchronised at once, on the calling thread, and never times out.
            /// </summary>
            public Task Start(TimeSpan t, Action synchronised, Action timedOut) { synchronised(); return Task.CompletedTask; }
            public void Dispose() { }
        }

        /// <summary>A ready device whose layer entities are the ones the layer factory hands out (what is written stays there).</summary>
        sealed class Device : IDevice, IDeviceOverlayable
        {
            public readonly Layout L = new Layout();
            public Device() { L.Inputs.Add(new Input(this, 0)); L.Inputs.Add(new Input(this, 1)); }
            public IDeviceInfo DeviceInfo { get; } = new Info();
            public IConnection Connection => null;
            public bool IsReady => true;
            public bool IsConnected() => true;
            public bool IsUnavailable => false;
            public bool RequiresFirmwareUpdate => false;
            public WorstAlarmSeverity WorstAlarmSeverity => default;
            public WorstAlarmReason WorstAlarmReason => default;
            public event EventHandler<EventArgs> Ready, Unavailable, Terminated;
            public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
            public event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent;
            public void Terminate() { }
            /// <summary>
            /// Ready actions run inline. Add, Remove and Clear do nothing, so values written to
            /// layers stay in the factory's layouts.
            /// </summary>
            public void CallWhenReady(Action action) => action();
            public IDeviceModelLayout Layout => L;
            public void Add(ILayerModelLayout layer) { }
            public void Remove(ILayerModelLayout layer) { }
            public ILayerSynchronisationAuditor Create(ILayerSyncInfo syncInfo) => new Auditor();
            public void Clear(IInputChannel channel, int layerNumber) { }
        }

        sealed class Supervisor : IDeviceSupervisorProvider
        {
            public List<IDevice> Devices = new List<IDevice>();
            /// <summary>
            /// Only the device list is used; none of the events are raised.
            /// </summary>
            public List<IDevice> DevicesCopy => Devices.ToList();
            public bool AnyDevices => Devices.Count > 0;
            public void Terminate(uint h) { }
            public void Start() { }
            public void Stop() { }
            public event EventHandler<NewDeviceFoundEventArgs> NewDeviceFound;
            public event EventHandler<NewFallbackDeviceFoundEventArgs> NewFallbackDeviceFound;
            public event EventHandler<TerminateDeviceEventArgs> TerminateDevice;
            public event EventHandler<ConnectionRejectedEventArgs> ConnectionRejected;
            public event EventHandler<FirmwareUpdateRequiredEventArgs> FirmwareUpdateRequired;
        }

        sealed class LayerLayout : ILayerModelLayout
        {
            /// <summary>
            /// Kept as a field so the test can read back the gain written to this layer.
            /// </summary>
            public readonly InputGain Gain = new InputGain();
            public LayerLayout(int channel, int layer)
            {
                ChannelNumber = channel; LayerNumber = layer;
                // The layer exposes gain, delay and mute, plus one high-shelf FIR EQ group, as the
                // layer the runtime writes to.
                NonEqCurveEntities = new EntityBase[] { Gain, new InputDelayTime(), new InputMute() };
                EqCurveParameters = new EntityGroupBase[] { new FirHighShelfEqParameters(0, new List<EntityBase> { new EqHighShelfFirGainInput(), new EqHighShelfFirFrequencyInput() }) };
            }
            public int ModelNumber => 3544;
            public int InterfaceNumber => 2;
            public int ChannelNumber { get; }
            public int LayerNumber { get; }
            public IReadOnlyList<EntityBase> AllEntities => NonEqCurveEntities;
            public IReadOnlyList<EntityBase> NonEqCurveEntities { get; }
            public IReadOnlyList<EntityGroupBase> EqCurveParameters { get; }
        }

        /// <summary>The model's layer data (not in the tree): one layout per channel and layer, kept so the test can read what was written.</summary>
        sealed class Layers : ILayerModelFactory
        {
            /// <summary>
            /// One layout per (channel, layer), read by the test while ticks may be writing, hence
            /// the locks.
            /// </summary>
            public readonly Dictionary<(int, int), LayerLayout> Made = new Dictionary<(int, int), LayerLayout>();
            public ILayerModelLayout Fetch(int m, int i, int channel, int layer)
            {
                // Repeated fetches of the same channel and layer return the same layout, so later
                // writes land on what the test reads.
                lock (Made) { if (!Made.TryGetValue((channel, layer), out var l)) Made[(channel, layer)] = l = new LayerLayout(channel, layer); return l; }
            }
            public ILayerModelLayout FetchPrototype() => new LayerLayout(0, 0);
            /// <summary>
            /// NaN means the layer was never fetched, which is distinct from a layer reset to gain
            /// 0.
            /// </summary>
            public double Gain(int channel, int layer) { lock (Made) return Made.TryGetValue((channel, layer), out var l) ? l.Gain.Value : double.NaN; }
        }

        sealed class SyncInfo : ILayerSyncInfo
        {
            public int ModelNumber => 3544;
            public int InterfaceNumber => 2;
            public int DeviceChannelNo { get; set; }
            public int LayerNumber { get; set; }
            public IEnumerable<ILayerMemberInfo> Members => new ILayerMemberInfo[0];
        }

        sealed class Syncs : ILayerSyncInfoFactory
        {
            /// <summary>
            /// Sync info carries only channel and layer; model and interface arguments are ignored.
            /// </summary>
            public ILayerSyncInfo Fetch(int m, int i, int channel, int layer) => new SyncInfo { DeviceChannelNo = channel, LayerNumber = layer };
        }

        sealed class Defaults : IDefaultDeviceValuesProvider
        {
            /// <summary>
            /// Both lookups return null default values.
            /// </summary>
            public IDefaultDeviceValues FetchDefault() => null;
            public IDefaultDeviceValues Fetch(int m, int i, bool d) => null;
        }

        sealed class Group : IGroupSessionInfo
        {
            public int Number { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public string Name { get; set; }
            public string Color { get; set; }
            public int MixerPosition { get; set; }
            public bool IsVisible { get; set; }
            public List<GroupBellCurveParamsState> BellCurves { get; set; }
            public GroupHighShelfFirCurveParamsState HighShelfCurve { get; set; }
            public List<GroupLowShelfCurveParamsState> LowShelfCurves { get; set; }
            public double? MasterGain { get; set; }
            public double? MasterDelayTime { get; set; }
            public bool? IsMasterMuted { get; set; }
            public List<GroupMemberSessionInfo> Members { get; set; }
            public List<GroupMemberSessionInfo> ProvisionalMembers { get; set; }
            /// <summary>
            /// The setters store what the runtime writes back, so the test can check MasterGain and
            /// Members after an edit.
            /// </summary>
            public void SetCurves(List<GroupBellCurveParamsState> b, GroupHighShelfFirCurveParamsState h, List<GroupLowShelfCurveParamsState> l) { BellCurves = b; HighShelfCurve = h; LowShelfCurves = l; }
            public void SetStripState(double g, double d, bool m) { MasterGain = g; MasterDelayTime = d; IsMasterMuted = m; }
            public void SetMembers(List<GroupMemberSessionInfo> members) => Members = members;
        }

        sealed class Session : IGroupSessionInfoProvider
        {
            /// <summary>
            /// Groups 1 to 12, each with an empty member list; Groups[0] is group 1, which is G1.
            /// </summary>
            public readonly List<Group> Groups = Enumerable.Range(1, 12).Select(n => new Group { Number = n, Members = new List<GroupMemberSessionInfo>() }).ToList();
            public IEnumerable<IGroupSessionInfo> Fetch() => Groups;
            public event Action SessionDataApplied;
        }

        /// <summary>
        /// The member key given to the session. The device assertions hold only if the runtime
        /// resolves this key to _device.
        /// </summary>
        const string Key = "garsanix:000000FF";
        static readonly GroupId G1 = new GroupId(1);
        readonly Device _device = new Device();
        readonly Layers _layers = new Layers();
        readonly Session _session = new Session();
        readonly CompositionContainer _container;
        readonly GroupsRuntime _runtime;

        public GroupsRuntimeTests()
        {
            // GroupPartitionProvider is loaded by name with throwOnError set, so a missing type
            // fails the constructor rather than composing without it.
            _container = new CompositionContainer(new TypeCatalog(typeof(GroupsRuntime), typeof(AttachedDeviceSupervisors),
                typeof(GroupsRuntime).Assembly.GetType("Daltetia.Host.Infrastructure.Providers.Groups.GroupPartitionProvider", true)));
            _container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            // The fakes are exported under their interfaces, so the runtime's imports resolve to
            // the instances the test inspects.
            _container.ComposeExportedValue<ILayerModelFactory>(_layers);
            _container.ComposeExportedValue<ILayerSyncInfoFactory>(new Syncs());
            _container.ComposeExportedValue<IDefaultDeviceValuesProvider>(new Defaults());
            _container.ComposeExportedValue<IGroupSessionInfoProvider>(_session);
            var physical = new Supervisor { Devices = { _device } };
            // Reflection assigns the fake supervisor as Physical on the container's
            // AttachedDeviceSupervisors instance, so the runtime finds _device there.
            typeof(AttachedDeviceSupervisors).GetProperty(nameof(AttachedDeviceSupervisors.Physical)).SetValue(_container.GetExportedValue<AttachedDeviceSupervisors>(), physical);
            _runtime = _container.GetExportedValue<GroupsRuntime>();
            // Timings are set before any device starts: no audit period, no debounce, so edits
            // apply at once, and a 200 ms verify after an edit.
            _runtime.AuditPeriod = TimeSpan.Zero;
            _runtime.VerifyAfterEdit = TimeSpan.FromMilliseconds(200);
            _runtime.Debounce = TimeSpan.Zero;
        }

        /// <summary>
        /// The runtime is disposed before the container that composed it.
        /// </summary>
        public void Dispose() { _runtime.Dispose(); _container.Dispose(); }

        /// <summary>
        /// G1's mask byte in the device blob; 0x01 means input 0 is a member.
        /// </summary>
        byte Bit => _device.L.Blob.Value[MembershipBlob.ByteIndexOf(G1)];

        /// <summary>Ticks run on the thread pool, which the whole suite keeps busy (seconds of delay seen): a 10 s bound.</summary>
        static bool Within(Func<bool> done)
        {
            // Polls every 20 ms until done or 10 s have passed, then checks once more, so a
            // success at the deadline still counts.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < deadline) Thread.Sleep(20);
            return done();
        }

        [Fact]
        public void A_session_group_is_applied_on_start_follows_edits_and_a_removed_member_is_reset()
        {
            // Session group 1 gets input 0 of the device and a master gain of -6.
            _session.Groups[0].Members.Add(new GroupMemberSessionInfo { DeviceKey = Key, Channel = 0 });
            _session.Groups[0].MasterGain = -6;
            // Released on every tick; waiting on it proves at least one tick ran.
            var ticked = new SemaphoreSlim(0);
            _runtime.Ticked += (s, e) => ticked.Release();

            // The session is loaded into the store before devices start ticking.
            _runtime.LoadFromSession();
            _runtime.StartDevices();

            Assert.True(ticked.Wait(10000), "no tick");
            // G1 is applied as layer 1 of input 0: the bit is set and the layer gain is -6.
            Assert.True(Within(() => Bit == 0x01 && _layers.Gain(0, 1) == -6), $"start: bit {Bit:X2}, layer gain {_layers.Gain(0, 1)}");
            // Input 1's layer was either never fetched or left at 0.
            Assert.True(double.IsNaN(_layers.Gain(1, 1)) || _layers.Gain(1, 1) == 0, "input 1 is not a member");

            // An edit through the store, with no session change.
            _runtime.Store.Update(d => d.UpdateValues(G1, v => v.With(OverlayParam.Gain, -3)));

            Assert.True(Within(() => _layers.Gain(0, 1) == -3), $"edit: layer gain {_layers.Gain(0, 1)}");
            // The edit was written back to the session's group.
            Assert.Equal(-3, _session.Groups[0].MasterGain);

            // Removing the last member also resets the group's values.
            _runtime.Store.Update(d => d.RemoveMember(G1, new ChannelRef(Key, 0)));

            // The bit clears and the layer gain returns to 0.
            Assert.True(Within(() => Bit == 0 && _layers.Gain(0, 1) == 0), $"remove: bit {Bit:X2}, layer gain {_layers.Gain(0, 1)}");
            // The removal was written back to the session as well.
            Assert.Empty(_session.Groups[0].Members);
        }
    }
}
