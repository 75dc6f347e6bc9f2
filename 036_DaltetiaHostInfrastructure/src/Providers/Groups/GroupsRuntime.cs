/*
 * Keeps one shared groups document (Store) and reconciles every attached device against it through
 * a coordinator and per-device gateways. Devices come from the physical and virtual supervisors
 * through AddDevice. Store edits, readiness changes, retries, verify timers and a periodic audit
 * all lead to TickDeviceAsync, which runs one tick at a time per device behind a semaphore. Before
 * a device is first reconciled, first sight either imports its observed membership into undecided
 * legacy groups or opens a settings question, and ResolveConflictsAsync answers those questions
 * one device at a time. Session loads replace the document and bump a generation that voids open
 * questions, and document changes are written back through PersistNow. StartDevices must be called
 * before any device is managed, and Dispose undoes that wiring.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Groups.Core;
using Daltetia.IO;
using Daltetia.Session;

namespace Daltetia.Host.Infrastructure.Providers.Groups
{
    /// <summary>
    /// The groups engine's runtime ownership. The host already owns every
    /// IDevice and the loaded session, so it holds the engine's store,
    /// coordinator and device gateways, and plugins manage groups through
    /// this part. Exported under both the concrete type and the
    /// ISessionDeviceGroupsApplier contract; one part instance is shared.
    /// </summary>
    [Export(typeof(GroupsRuntime))]
    [Export(typeof(ISessionDeviceGroupsApplier))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class GroupsRuntime : ISessionDeviceGroupsApplier, IDisposable
    {
        private readonly ILayerModelFactory _layers;
        private readonly ILayerSyncInfoFactory _syncInfos;
        private readonly Func<GroupPartitionProvider> _partitioner;
        private readonly AttachedDeviceSupervisors _supervisors;
        private readonly IEventAggregator _eva;
        /// <summary>
        /// Token from the clones-applied subscription made in StartDevices, kept so Dispose can
        /// unsubscribe it.
        /// </summary>
        private SubscriptionToken _clonesApplied;
        private readonly IGroupSessionInfoProvider _session;
        /// <summary>
        /// Debounce slot handed by reference to Schedule; each new schedule cancels the source held
        /// here before replacing it.
        /// </summary>
        private CancellationTokenSource _tickDebounce;
        /// <summary>
        /// Delay that Schedule uses to merge bursts of store changes into one targeted tick; zero
        /// or less runs the tick at once on the calling thread.
        /// </summary>
        public TimeSpan Debounce { get; set; } = TimeSpan.FromMilliseconds(25);

        /// <summary>
        /// How soon after a tick applies an edit the verify-scoped check of
        /// the device runs.
        ///
        /// Set to zero to disable.
        /// </summary>
        public TimeSpan VerifyAfterEdit { get; set; } = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Device keys whose legacy membership was seeded from a clone. First sight treats them as
        /// already decided, and a virtual device listed here keeps its saved membership instead of
        /// having it cleared.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _seededFromClone = new ConcurrentDictionary<string, byte>(StringComparer.Ordinal);

        /// <summary>
        /// Group numbers whose undecided membership was seeded from a device
        /// clone. Adopted once the session's clones are applied.
        /// </summary>
        private readonly ConcurrentDictionary<int, byte> _seededGroups = new ConcurrentDictionary<int, byte>();
        /// <summary>
        /// Keyed by the IDevice itself rather than by its device key, so a device that is announced
        /// again finds its existing gateway.
        /// </summary>
        private readonly ConcurrentDictionary<IDevice, DaltetiaDeviceGateway> _gateways = new ConcurrentDictionary<IDevice, DaltetiaDeviceGateway>();
        /// <summary>
        /// The exact delegate subscribed to DeviceDisconnected for each device is stored, because
        /// RemoveDevice must unsubscribe that same instance.
        /// </summary>
        private readonly ConcurrentDictionary<IDevice, EventHandler<DeviceDisconnectedEventArgs>> _disconnectHandlers = new ConcurrentDictionary<IDevice, EventHandler<DeviceDisconnectedEventArgs>>();
        /// <summary>
        /// Device keys whose first-sight import is done or was deliberately skipped; together with
        /// _valuesChecked it lets first sight return Done at once.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _imported = new ConcurrentDictionary<string, byte>(StringComparer.Ordinal);
        /// <summary>
        /// One-permit semaphore per device key, created on demand. ResolveConflictsAsync takes the
        /// same semaphore, so question handling and ticks on one device never overlap.
        /// </summary>
        private readonly ConcurrentDictionary<string, SemaphoreSlim> _tickLocks = new ConcurrentDictionary<string, SemaphoreSlim>(StringComparer.Ordinal);
        /// <summary>
        /// Guards _lastTargetDoc and the debounce slot.
        /// </summary>
        private readonly object _debounce = new object();
        /// <summary>
        /// Devices that have already logged the "converged" line once; after that, only quiet wire
        /// observations are logged for them.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _quietLogged = new ConcurrentDictionary<string, byte>(StringComparer.Ordinal);
        /// <summary>
        /// Document as of the last targeted tick; TickTouchedAsync diffs the current document
        /// against it to find the devices to tick.
        /// </summary>
        private GroupsDocument _lastTargetDoc = GroupsDocument.WithAllGroups();
        private readonly object _persistLock = new object();
        /// <summary>
        /// Baseline for write-back diffs. While it is still null, before any session load,
        /// PersistNow passes no changed set instead of a diff.
        /// </summary>
        private GroupsDocument _lastPersistedDoc;
        private const int DefaultTickConcurrency = 16;
        /// <summary>
        /// Caps the ticks that TickManyAsync runs at once at 16; ticks started directly through
        /// TickDeviceAsync do not take this semaphore.
        /// </summary>
        private readonly SemaphoreSlim _tickFanout = new SemaphoreSlim(DefaultTickConcurrency, DefaultTickConcurrency);
        /// <summary>
        /// Consecutive failed ticks per device; any tick that does not fail removes the entry,
        /// which restarts the backoff.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _retryCount = new ConcurrentDictionary<string, int>(StringComparer.Ordinal);
        public TimeSpan RetryBackoffBase { get; set; } = TimeSpan.FromSeconds(1);
        public int MaxImmediateRetries { get; set; } = 5;
        /// <summary>
        /// Group numbers 1–12 whose session record had null Members at load, so their membership is
        /// still undecided. Clones and first sight fill them in, PersistNow leaves them out of
        /// write-back, and a group leaves this set once it is adopted or edited by the operator.
        /// </summary>
        private readonly ConcurrentDictionary<int, byte> _legacyGroups = new ConcurrentDictionary<int, byte>();
        /// <summary>
        /// Keys of devices attached as IVirtualDevice; their membership is kept out of write-back
        /// and cleared at first sight unless PersistVirtualMembership is set.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _virtualDeviceKeys = new ConcurrentDictionary<string, byte>(StringComparer.Ordinal);
        /// <summary>
        /// Next audit slot per device, advanced by NextAuditScope so each sweep observes a
        /// different window.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _auditCursor = new ConcurrentDictionary<string, int>(StringComparer.Ordinal);
        public TimeSpan AuditPeriod { get; set; } = TimeSpan.FromSeconds(45);
        public int AuditSlotsPerPass { get; set; } = 8;
        private CancellationTokenSource _auditCts;

        /// <summary>
        /// Whether membership on virtual devices is written back into the
        /// session. Off by default. Physical devices are unaffected whatever
        /// this is set to — their membership is persisted unconditionally.
        /// </summary>
        public bool PersistVirtualMembership { get; set; }
        /// <summary>
        /// Device keys whose settings-question phase has finished.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _valuesChecked = new ConcurrentDictionary<string, byte>(StringComparer.Ordinal);

        /// <summary>
        /// Devices whose first-sight deferral has already been logged, so the
        /// log reads as one deferral, not one per tick.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _firstSightDeferredLogged = new ConcurrentDictionary<string, byte>(StringComparer.Ordinal);
        internal TimeSpan FirstSightDeferralLimit { get; set; } = TimeSpan.FromMinutes(2);

        /// <summary>
        /// When each device's current first-sight deferral began: set when a
        /// sight is deferred, removed when one completes. A deferral that keeps
        /// recurring for FirstSightDeferralLimit gives up; _firstSightGivenUp
        /// records why.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _firstSightDeferredSince = new ConcurrentDictionary<string, DateTime>(StringComparer.Ordinal);
        /// <summary>
        /// Devices whose first sight gave up, with the reason. BlobUnread is cleared once a tick
        /// reads the blob; ReadsFailing stays until the per-device state is reset on attach,
        /// removal or session load.
        /// </summary>
        private readonly ConcurrentDictionary<string, FirstSightDeferral> _firstSightGivenUp = new ConcurrentDictionary<string, FirstSightDeferral>(StringComparer.Ordinal);
        /// <summary>
        /// At most one pending verify per device key; scheduling a new one cancels the older
        /// source.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _verifyTimers = new ConcurrentDictionary<string, CancellationTokenSource>(StringComparer.Ordinal);
        /// <summary>
        /// Main lock over session state, open questions, remembered answers and the decision
        /// document. Store changes raised while it is held only flag persistence, and
        /// FlushDeferredPersist performs it after the lock is released.
        /// </summary>
        private readonly object _valuesState = new object();
        /// <summary>
        /// An entry means a settings question is open for the device. Its ticks skip first sight
        /// and hold back the request's HeldGroups.
        /// </summary>
        private readonly ConcurrentDictionary<string, ValuesDecisionRequest> _pendingValuesDecision = new ConcurrentDictionary<string, ValuesDecisionRequest>(StringComparer.Ordinal);
        /// <summary>
        /// Lets only one device's questions be resolved at a time, across all devices.
        /// </summary>
        private readonly SemaphoreSlim _valuesDecisionQueue = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Bumped by LoadFromSession and Dispose. A first sight or request that captured an older
        /// value is discarded.
        /// </summary>
        private long _valuesGeneration;
        /// <summary>
        /// Cancelled and replaced on each session load; requests and ticks carry its token, so a
        /// reload stops them.
        /// </summary>
        private CancellationTokenSource _valuesSession = new CancellationTokenSource();
        /// <summary>
        /// Remembered answers keyed by (group number, canonical device values). They are reused
        /// while the group's decision version and canonical session values still match.
        /// </summary>
        private readonly Dictionary<(int, GroupValues), ValuesDecision> _decidedConflicts = new Dictionary<(int, GroupValues), ValuesDecision>();
        /// <summary>
        /// Decision version per group, indexed directly by group number, so numbers up to 12 fit.
        /// InvalidateDecisions bumps the version, and any answer recorded under an older version is
        /// ignored.
        /// </summary>
        private readonly long[] _groupDecisionVersions = new long[13];
        /// <summary>
        /// Newest document seen by OnStoreChanged, the reference for deciding whether a change
        /// altered a group's values or members.
        /// </summary>
        private GroupsDocument _lastDecisionDocument = GroupsDocument.WithAllGroups();
        /// <summary>
        /// Set by a session load that waits for clones and cleared by OnSessionDeviceClonesApplied;
        /// while set, devices not yet applied by the session are held.
        /// </summary>
        private volatile bool _awaitingClones;
        /// <summary>
        /// The device instance ApplySessionGroupsAsync recorded for each key, compared by reference
        /// with the instance the gateway currently serves.
        /// </summary>
        private readonly ConcurrentDictionary<string, IDevice> _appliedBySession = new ConcurrentDictionary<string, IDevice>(StringComparer.Ordinal);
        /// <summary>
        /// Count of non-window ticks waiting on or running for each device. Background window ticks
        /// yield while it is above zero, and the gateway receives a predicate that reads it.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _interactiveWaiters = new ConcurrentDictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// True only around Store.Replace in LoadFromSession; OnStoreChanged and PersistNow then
        /// skip decision invalidation and write-back.
        /// </summary>
        private bool _applyingSession;
        private bool _devicesStarted;
        private bool _disposed;
        /// <summary>
        /// Per-thread flag marking store updates made by import code, so OnStoreChanged and
        /// PersistNow do not treat them as operator edits.
        /// </summary>
        [ThreadStatic]
        private static bool _importingOnThisThread;
        /// <summary>
        /// Per-thread flag set when Store.Changed fires while this thread holds _valuesState;
        /// FlushDeferredPersist performs the write once the lock is left.
        /// </summary>
        [ThreadStatic]
        private static bool _persistDeferred;
        /// <summary>
        /// Records whether any deferred change came from an import, so the flushed write runs as an
        /// import.
        /// </summary>
        [ThreadStatic]
        private static bool _persistDeferredAsImport;

        /// <summary>
        /// Builds a store holding every group, a coordinator that canonicalises values through the
        /// overlay defaults, and a channel index. No device is attached and no event is subscribed
        /// until StartDevices.
        /// </summary>
        [ImportingConstructor]

        internal GroupsRuntime(ILayerModelFactory layers, ILayerSyncInfoFactory syncInfos, ExportFactory<GroupPartitionProvider> partitioner, IDefaultDeviceValuesProvider defaultDeviceValues, AttachedDeviceSupervisors supervisors, IEventAggregator eva, IGroupSessionInfoProvider session)
        {
            _layers = layers;
            _syncInfos = syncInfos;
            // Each call creates a fresh export from the factory, so every gateway gets its own
            // partition provider.
            _partitioner = () => partitioner.CreateExport().Value;
            _supervisors = supervisors;
            _eva = eva;
            _session = session;
            Defaults = new OverlayDefaults(defaultDeviceValues);
            Store = new GroupsStore(GroupsDocument.WithAllGroups());
            Coordinator = new GroupsCoordinator(Store) { Canonicalise = Defaults.Canonical };
            Channels = new GroupsChannelIndex();
            // Coordinator sync failures, raised after its bounded retries, are republished as
            // exception log events naming the device and the intent.
            Coordinator.SyncFailed += (s, e) => _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Exception = e.Error, Title = $"[Groups] {e.DeviceKey}: {e.Intent} failed after bounded retries" });


        }

        public GroupsStore Store { get; }
        public GroupsCoordinator Coordinator { get; }
        internal OverlayDefaults Defaults { get; }
        internal GroupsChannelIndex Channels { get; }
        /// <summary>
        /// Read when a gateway is created in AddDevice, so a change affects only gateways created
        /// afterwards.
        /// </summary>
        internal GroupsGatewayOptions GatewayOptions { get; set; }
        public bool LogTicks { get; set; }

        /// <summary>
        /// Finds the live gateway currently serving a device key, or null for a
        /// device this runtime does not own. Used by live per-input observation.
        /// </summary>
        internal DaltetiaDeviceGateway GatewayFor(string deviceKey) => Coordinator.GatewayOf(deviceKey) as DaltetiaDeviceGateway;

        /// <summary>
        /// A device's live gateway, for low-rate interactive observation through
        /// IDeviceGateway.
        /// </summary>
        public IDeviceGateway LiveGateway(string deviceKey) => GatewayFor(deviceKey);

        /// <summary>
        /// Fired after each device tick, with that tick's result.
        /// </summary>
        public event EventHandler<DeviceTickResult> Ticked;

        /// <summary>
        /// Ordinary load: devices are not held waiting for clone completion.
        /// </summary>
        public void LoadFromSession() => LoadFromSession(awaitingClones: false);

        /// <summary>
        /// Loads the session baseline. awaitingClones marks documents loaded
        /// during an import lifetime, where first sight waits for that
        /// lifetime's clone completion; ordinary mid-import reloads must not be
        /// parked behind a drain that has already finished.
        /// </summary>
        private void LoadFromSession(bool awaitingClones)
        {
            // The session is fetched before _valuesState is taken.
            var infos = _session.Fetch().ToList();
            CancellationTokenSource invalidated;
            // Everything under the lock resets per-session state. The cancellation source is
            // swapped and the generation bumped, so open questions and first sights stop.
            // Remembered answers, first-sight bookkeeping and seeding marks are cleared, so every
            // device goes through first sight again.
            lock (_valuesState)
            {
                invalidated = _valuesSession;
                _valuesSession = new CancellationTokenSource();
                _valuesGeneration++;
                _pendingValuesDecision.Clear();
                _decidedConflicts.Clear();
                _valuesChecked.Clear();
                _firstSightDeferredSince.Clear();
                _firstSightGivenUp.Clear();
                _firstSightDeferredLogged.Clear();
                _awaitingClones = awaitingClones;
                _appliedBySession.Clear();
                // Set around the replace so that any Store.Changed handling during it neither
                // invalidates decisions nor writes back.
                _applyingSession = true;
                try { Store.Replace(GroupSessionDocumentMapper.ToDocument(infos, Defaults)); }
                finally { _applyingSession = false; }
                // Both baselines move to the loaded document, so neither the decision logic nor
                // the next write-back sees the load as an edit.
                _lastDecisionDocument = Store.Document;
                lock (_persistLock) { _lastPersistedDoc = Store.Document; }
                _legacyGroups.Clear();
                // A record with null Members is undecided: for example, group 3 with Members null
                // becomes legacy, while group 3 with an empty list counts as decided with no
                // members.
                foreach (var g in infos)
                    if (g.Number >= 1 && g.Number <= 12 && g.Members == null)
                        _legacyGroups.TryAdd(g.Number, 0);
                _imported.Clear();
                _seededFromClone.Clear();
                _seededGroups.Clear();
            }
            // Cancelled only after the lock is released, since cancellation callbacks run
            // synchronously on this thread.
            invalidated.Cancel();
            invalidated.Dispose();
        }

        /// <summary>
        /// A load that arrives with session data is part of an import, so first sight waits for
        /// that import's clones.
        /// </summary>
        private void OnSessionDataApplied() => LoadFromSession(awaitingClones: true);

        /// <summary>
        /// A device the session load still holds: its clone did not finish in
        /// time, and first sight must not treat the device's own memory as a
        /// decision. Returns to normal once the device's clone is applied.
        /// </summary>
        private bool IsHeldForSessionLoad(string deviceKey) => _awaitingClones && !IsAppliedBySession(deviceKey);

        /// <summary>
        /// True only when the recorded instance is the very object the current gateway serves; a
        /// device that came back as a new instance needs a fresh apply.
        /// </summary>
        private bool IsAppliedBySession(string deviceKey) =>
            _appliedBySession.TryGetValue(deviceKey, out IDevice appliedDevice)
            && ReferenceEquals(GatewayFor(deviceKey)?.Device, appliedDevice);

        /// <summary>
        /// Import completion applier: seeds the undecided groups from the
        /// device's clone membership, marks the device as applied by the
        /// session, waits briefly for its gateway to attach, then ticks this
        /// device through the ordinary reconciliation with a full observation.
        /// </summary>
        public async Task ApplySessionGroupsAsync(IDevice device, byte[] cloneMembership, System.Threading.CancellationToken ct)
        {
            // A null device or an already cancelled token does nothing, and nothing is recorded.
            if (device == null || ct.IsCancellationRequested) return;
            // Seed BEFORE the tick below; OnSessionDeviceClonesApplied
            // finishes the classification once the decisions exist.
            if (cloneMembership != null)
                SeedLegacyMembershipFromClone(device, cloneMembership);
            // The applied mark is written under the lock after the disposal check, so a disposed
            // runtime records nothing.
            var deviceKey = DaltetiaDeviceKey.Of(device);
            lock (_valuesState)
            {
                if (_disposed) return;
                _appliedBySession[deviceKey] = device;
            }
            // Polls every 20 ms, up to SessionApplyAttachWait (5 s by default), until the gateway
            // for the key serves this exact instance; cancellation ends the call without a tick.
            var attachBy = DateTime.UtcNow + SessionApplyAttachWait;
            try
            {
                while (!ReferenceEquals(GatewayFor(deviceKey)?.Device, device) && DateTime.UtcNow < attachBy)
                    await Task.Delay(20, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { return; }
            // Without a matching gateway no tick runs here; AddDevice schedules its own tick when
            // the gateway attaches.
            if (!ReferenceEquals(GatewayFor(deviceKey)?.Device, device)) return;
            // A full observation, so reconciliation sees every slot right after the session's
            // groups are applied.
            await TickDeviceAsync(deviceKey, ObserveScope.Full).ConfigureAwait(false);
        }

        /// <summary>
        /// How long ApplySessionGroupsAsync waits for the device's gateway before giving up on its
        /// tick.
        /// </summary>
        internal TimeSpan SessionApplyAttachWait { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The session's clones are applied: the groups seeded from clones are
        /// adopted as this session's decision and persisted, and devices that
        /// were held for the session load are ticked.
        /// </summary>
        private void OnSessionDeviceClonesApplied()
        {
            ISet<int> adopted;
            List<string> awaitingDevices = null;
            lock (_valuesState)
            {
                if (_disposed) return;
                // Seeded groups are snapshotted and cleared, then stop being legacy, so PersistNow
                // writes them as decided from now on.
                adopted = new HashSet<int>(_seededGroups.Keys);
                _seededGroups.Clear();
                foreach (var g in adopted) _legacyGroups.TryRemove(g, out _);
                // The hold ends here: devices the session did not apply are collected so they can
                // be ticked once the lock is released.
                if (_awaitingClones)
                {
                    _awaitingClones = false;
                    awaitingDevices = Coordinator.Devices.Where(key => !IsAppliedBySession(key)).ToList();
                }
            }
            // The adopted groups are forced into the write even if their records did not change
            // since the last persist.
            if (adopted.Count > 0) PersistNow(adopted);
            if (awaitingDevices != null) _ = TickManyAsync(awaitingDevices);
        }

        /// <summary>
        /// Seeds the undecided groups' membership for this device from its
        /// membership clone.
        /// </summary>
        private void SeedLegacyMembershipFromClone(IDevice device, byte[] cloneMembership)
        {
            try
            {
                lock (_valuesState)
                {
                    // Only a 64-byte clone is decoded. Any other length, a disposed runtime or the
                    // absence of undecided groups leaves the document alone.
                    if (_disposed || device == null || cloneMembership?.Length != 64 || _legacyGroups.IsEmpty) return;
                    var deviceKey = DaltetiaDeviceKey.Of(device);
                    // Candidate channels are the layout's input channels numbered 0–7; a device
                    // with no layout contributes none.
                    var channels = device.Layout?.InputChannels?.OfType<IInputDspModel>().OfType<IInputChannel>()
                        .Select(c => c.DeviceChannelNo)
                        .Where(n => n >= 0 && n < 8).ToList() ?? new List<int>();
                    // Yields a per-group byte used as a channel bitmask, bit c standing for
                    // channel c.
                    var bits = MembershipBlob.Decode(cloneMembership);
                    var legacy = _legacyGroups.Keys.Select(n => new GroupId(n)).ToList();
                    var decided = new HashSet<int>();
                    _importingOnThisThread = true;
                    try
                    {
                        // decided is cleared at the start of the update function, so it reflects
                        // only the run whose result is kept if the function is called more than
                        // once.
                        Store.Update(d =>
                        {
                            decided.Clear();
                            foreach (var group in legacy)
                            {
                                // For example, a mask of 0x05 keeps channels 0 and 2. A saved
                                // member of this device on channel 1 is removed, and channels 0
                                // and 2 are added if the layout has them. A group counts as
                                // decided when its mask is non-zero or a member had to be removed.
                                var blob = bits.TryGetValue(group, out var bit) ? bit : (byte)0;
                                if (blob != 0) decided.Add(group.Value);
                                foreach (var member in d[group].Members.Where(r => r.DeviceKey == deviceKey).ToList())
                                {
                                    if ((blob & (1 << member.Channel)) == 0)
                                    {
                                        d = d.RemoveMember(group, member);
                                        decided.Add(group.Value);
                                    }
                                }
                                foreach (var channel in channels)
                                {
                                    if ((blob & (1 << channel)) != 0)
                                        d = d.AddMember(group, new ChannelRef(deviceKey, channel));
                                }
                            }
                            return d;
                        });
                    }
                    finally { _importingOnThisThread = false; }
                    // Decided groups wait for OnSessionDeviceClonesApplied to adopt them; the
                    // device counts as seeded and imported, so first sight does not import it
                    // again.
                    foreach (var group in decided) _seededGroups[group] = 0;
                    _seededFromClone[deviceKey] = 0;
                    _imported[deviceKey] = 0;
                    var after = string.Join(" ", bits.OrderBy(kv => kv.Key).Select(kv => $"{kv.Key}=0x{kv.Value:X2}"));
                    Console.WriteLine($"[Groups] seeded legacy session membership for {deviceKey} from its clone: {after}");
                }
            }
            finally { FlushDeferredPersist(); }
        }

        /// <summary>
        /// Writes the document back into the loaded session, for the groups
        /// changed since the last write and those named in alsoWrite. Undecided
        /// legacy groups are left as the session holds them.
        /// </summary>
        internal void PersistNow(ISet<int> alsoWrite = null)
        {
            // Mid-replace documents are the session's to report, not ours to
            // diff and write around (see Store.Replace).
            if (_applyingSession) return;

            // Writes are serialised, and each one diffs the current document against the last one
            // written.
            lock (_persistLock)
            {
                var doc = Store.Document;
                var prev = _lastPersistedDoc;
                ISet<int> changed = prev == null ? null : ChangedGroupNumbers(prev, doc);
                // alsoWrite is merged only when a diff exists; with no baseline, no changed set is
                // passed at all.
                if (changed != null && alsoWrite != null) changed.UnionWith(alsoWrite);
                // A legacy group whose membership changed outside an import
                // belongs to the operator from that moment.
                if (!_importingOnThisThread && prev != null && changed != null)
                {
                    // A legacy group whose member set changed outside an import leaves the legacy
                    // set and is written from now on; the same change made by an import keeps it
                    // legacy and unwritten.
                    foreach (var g in changed)
                    {
                        if (_legacyGroups.IsEmpty || !_legacyGroups.ContainsKey(g)) continue;
                        if (!prev[new GroupId(g)].Members.SetEquals(doc[new GroupId(g)].Members))
                            _legacyGroups.TryRemove(g, out _);
                    }
                }
                try
                {
                    // Write-back gets the changed group numbers, a group filter that skips the
                    // remaining legacy groups, and a device filter that drops virtual devices
                    // unless PersistVirtualMembership is set.
                    GroupSessionDocumentMapper.WriteBack(doc, _session.Fetch(), Defaults,
                        changed,
                        g => !_legacyGroups.ContainsKey(g),
                        key => PersistVirtualMembership || !_virtualDeviceKeys.ContainsKey(key));
                    // The baseline moves only after a successful write, so the groups of a failed
                    // write are still in the next diff.
                    _lastPersistedDoc = doc;
                }
                catch (Exception ex)
                {
                    _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                    {
                        Exception = ex,
                        Title = "[Groups] session write-back failed"
                    });
                }
            }
        }

        /// <summary>
        /// The group numbers whose record differs between two documents.
        /// </summary>
        private static ISet<int> ChangedGroupNumbers(GroupsDocument prev, GroupsDocument next)
        {
            var changed = new HashSet<int>();
            // Compares the records of every group and keeps the numbers of those that are not
            // equal.
            foreach (var g in GroupId.All) if (next[g] != prev[g]) changed.Add(g.Value);
            return changed;
        }

        /// <summary>
        /// Only the first call has an effect; later calls return at once.
        /// </summary>
        public void StartDevices()
        {
            if (_devicesStarted) return;
            _devicesStarted = true;
            lock (_debounce)
            {
                // The targeted-tick baseline starts at the current document, so edits made before
                // start do not trigger targeted ticks.
                _lastTargetDoc = Store.Document;
            }
            Store.Changed += OnStoreChanged;
            _session.SessionDataApplied += OnSessionDataApplied;
            // The clones-applied handler runs on a background thread, not on the publisher's.
            _clonesApplied = _eva.GetEvent<Host.Infrastructure.Events.SessionDeviceClonesAppliedEvent>()
                .Subscribe(OnSessionDeviceClonesApplied, ThreadOption.BackgroundThread);
            // Each present supervisor is subscribed before its current devices are added, so a
            // device found meanwhile is not missed; a missing supervisor is skipped.
            foreach (var sup in new IDeviceSupervisorProvider[] { _supervisors.Physical, _supervisors.Virtual })
            {
                if (sup == null) continue;
                sup.NewDeviceFound += OnNewDevice;
                sup.NewFallbackDeviceFound += OnNewFallbackDevice;
                sup.TerminateDevice += OnTerminateDevice;
                foreach (var d in sup.DevicesCopy) AddDevice(d);
            }
            // Anti-entropy: periodically re-observe every attached device.
            StartAudit();
        }

        private void StartAudit()
        {
            // A period of zero or less turns the audit off.
            if (AuditPeriod <= TimeSpan.Zero) return;
            _auditCts = new CancellationTokenSource();
            _ = AuditLoopAsync(_auditCts.Token);
        }

        private async Task AuditLoopAsync(CancellationToken ct)
        {
            try
            {
                while (true)
                {
                    // The delay comes first, so the first sweep runs one full period after start;
                    // cancellation ends the loop.
                    await Task.Delay(AuditPeriod, ct).ConfigureAwait(false);
                    if (_disposed) break;
                    // A failed sweep is only logged and the loop goes on to the next period.
                    try { await SweepAllAsync().ConfigureAwait(false); }
                    catch (Exception ex) { Console.WriteLine($"[Groups] audit sweep failed: {ex.GetType().Name}: {ex.Message}"); }
                }
            }
            catch (OperationCanceledException) { /* shutting down */ }
        }

        /// <summary>
        /// One anti-entropy pass across the attached devices, each observing
        /// its next window of layer slots. Devices with interactive ticks
        /// waiting are skipped; the rest of the sweep proceeds.
        /// </summary>
        public async Task SweepAllAsync()
        {
            lock (_debounce) { _lastTargetDoc = Store.Document; }
            // Devices with interactive ticks waiting or running are left out of this pass; each
            // remaining device observes the next window given by NextAuditScope.
            var quiet = Coordinator.Devices.Where(k =>
                (_interactiveWaiters.TryGetValue(k, out var w) ? w : 0) == 0).ToList();
            await TickManyAsync(quiet, scopeFor: NextAuditScope).ConfigureAwait(false);
        }

        private void OnNewDevice(object sender, NewDeviceFoundEventArgs e) => AddDevice(e.Device);
        private void OnNewFallbackDevice(object sender, NewFallbackDeviceFoundEventArgs e) => AddDevice(e.Device);
        private void OnTerminateDevice(object sender, TerminateDeviceEventArgs e) => RemoveDevice(e.Device);

        internal void AddDevice(IDevice device)
        {
            // Only IDeviceOverlayable devices are managed; any other device is ignored.
            if (device == null || !(device is IDeviceOverlayable)) return;
            if (_gateways.TryGetValue(device, out var existing))
            {
                // A device can leave the list and return as the same instance.
                // The tick's history of a slot belongs to the connection that
                // observed it, so it is reset and the device is ticked again
                // once it is ready.
                Console.WriteLine($"[Groups] device re-announced: {existing.DeviceKey} (ready={device.IsReady}) — resetting layer slots");
                // The slot history belonged to the old connection, so it is reset, the channels
                // are indexed again and a tick is queued for when the device is ready.
                existing.ResetSlots();
                Channels.Add(device);
                device.CallWhenReady(() => TickDeviceAsync(existing.DeviceKey));
                return;
            }
            Console.WriteLine($"[Groups] device attached: {DaltetiaDeviceKey.Of(device)} (ready={device.IsReady})");
            var deviceKey = DaltetiaDeviceKey.Of(device);
            // The gateway receives a predicate that is true while interactive ticks wait on this
            // device key.
            var gateway = new DaltetiaDeviceGateway(device, _layers, _syncInfos, _partitioner, Defaults, GatewayOptions, () => _interactiveWaiters.TryGetValue(deviceKey, out var w) && w > 0);
            // If a concurrent AddDevice registered this device first, the new gateway is disposed
            // and this call stops without a second attach.
            if (!_gateways.TryAdd(device, gateway))
            {
                gateway.Dispose();  // concurrent AddDevice lost the race — do not leak the handlers or raise a duplicate attach
                return;
            }
            if (device is IVirtualDevice) _virtualDeviceKeys.TryAdd(gateway.DeviceKey, 0);
            try
            {
                // Any coordinator entry under the same key, such as one left by another device
                // instance, is replaced. Per-key first-sight state is reset, so the new connection
                // goes through first sight again.
                lock (_valuesState)
                {
                    Coordinator.RemoveDevice(gateway.DeviceKey);
                    Coordinator.AddDevice(gateway);
                    _imported.TryRemove(gateway.DeviceKey, out _);
                    _valuesChecked.TryRemove(gateway.DeviceKey, out _);
                    _pendingValuesDecision.TryRemove(gateway.DeviceKey, out _);
                    _firstSightDeferredLogged.TryRemove(gateway.DeviceKey, out _);
                    _firstSightDeferredSince.TryRemove(gateway.DeviceKey, out _);
                    _firstSightGivenUp.TryRemove(gateway.DeviceKey, out _);
                }
            }
            catch (InvalidOperationException) { }
            Channels.Add(device);
            // Ready, Unavailable and disconnect all go to OnDeviceReadiness; the disconnect
            // delegate is subscribed only if no handler is stored for this device yet.
            device.Ready += OnDeviceReadiness;
            device.Unavailable += OnDeviceReadiness;
            var disconnect = new EventHandler<DeviceDisconnectedEventArgs>((s, e) => OnDeviceReadiness(device, EventArgs.Empty));
            if (_disconnectHandlers.TryAdd(device, disconnect)) device.DeviceDisconnected += disconnect;
            // The first tick waits until the device is ready.
            device.CallWhenReady(() => TickDeviceAsync(gateway.DeviceKey));
        }

        internal void RemoveDevice(IDevice device)
        {
            // Only a device with a gateway is removed; events are unsubscribed with the stored
            // delegates.
            if (device == null || !_gateways.TryRemove(device, out var gateway)) return;
            device.Ready -= OnDeviceReadiness;
            device.Unavailable -= OnDeviceReadiness;
            if (_disconnectHandlers.TryRemove(device, out var disconnect))
                device.DeviceDisconnected -= disconnect;
            lock (_valuesState)
            {
                // The applied mark is dropped only if it names this instance, so the mark of a
                // newer instance with the same key survives.
                if (_appliedBySession.TryGetValue(gateway.DeviceKey, out var appliedDevice)
                    && ReferenceEquals(appliedDevice, device))
                    _appliedBySession.TryRemove(gateway.DeviceKey, out _);
                // Per-key state is cleared only when the coordinator actually removed this
                // gateway; if another gateway now serves the key, its state is left alone.
                if (Coordinator.RemoveDevice(gateway))
                {
                    _imported.TryRemove(gateway.DeviceKey, out _);
                    _valuesChecked.TryRemove(gateway.DeviceKey, out _);
                    _pendingValuesDecision.TryRemove(gateway.DeviceKey, out _);
                    _firstSightDeferredLogged.TryRemove(gateway.DeviceKey, out _);
                    _firstSightDeferredSince.TryRemove(gateway.DeviceKey, out _);
                    _firstSightGivenUp.TryRemove(gateway.DeviceKey, out _);
                }
            }
            Channels.Remove(device);
            gateway.Dispose();
        }

        private void OnDeviceReadiness(object sender, EventArgs e)
        {
            // Ready and unavailable both trigger a default tick, which lets the tick handle either
            // state.
            if (!(sender is IDevice device) || !_gateways.TryGetValue(device, out var gateway)) return;
            if (LogTicks) Console.WriteLine($"[Groups] {gateway.DeviceKey} {(device.IsReady ? "ready" : "unavailable")}");
            _ = TickDeviceAsync(gateway.DeviceKey);
        }

        private void OnStoreChanged(object sender, GroupsDocument doc)
        {
            lock (_valuesState)
            {
                // For operator edits, each group whose values or member set differ from the last
                // decision document loses its remembered answers. A document whose revision is not
                // newer than that document invalidates every group.
                if (!_importingOnThisThread && !_applyingSession)
                {
                    foreach (var g in GroupId.All)
                        if (doc.Revision <= _lastDecisionDocument.Revision || !SameDecisionState(_lastDecisionDocument[g], doc[g]))
                            InvalidateDecisions(g);
                }
                if (doc.Revision > _lastDecisionDocument.Revision) _lastDecisionDocument = doc;
            }
            // A targeted tick is scheduled for every change, session replacements included.
            ScheduleTargetedTick();
            if (_applyingSession) return;
            // When this thread holds _valuesState, persistence is only flagged for
            // FlushDeferredPersist. The import flag is OR-ed, so a single import among several
            // deferred changes makes the flush run as an import.
            if (Monitor.IsEntered(_valuesState))
            {
                _persistDeferred = true;
                _persistDeferredAsImport |= _importingOnThisThread;
            }
            else PersistNow();
        }

        private void FlushDeferredPersist()
        {
            // Does nothing when nothing is deferred or the thread is still inside _valuesState, as
            // in a nested call; the outermost holder flushes.
            if (!_persistDeferred || Monitor.IsEntered(_valuesState)) return;
            var asImport = _persistDeferredAsImport;
            _persistDeferred = false;
            _persistDeferredAsImport = false;
            var wasImporting = _importingOnThisThread;
            // The import flag is set to the deferred value only for this write and then restored.
            _importingOnThisThread = asImport;
            try { PersistNow(); }
            finally { _importingOnThisThread = wasImporting; }
        }

        /// <summary>
        /// Bursts of store changes become one TickTouchedAsync after the debounce.
        /// </summary>
        private void ScheduleTargetedTick() => Schedule(ref _tickDebounce, () => _ = TickTouchedAsync());

        public async Task TickTouchedAsync()
        {
            if (_disposed) return;
            GroupsDocument from;
            GroupsDocument to;
            // The baseline is read and advanced in one step, so two concurrent calls never tick
            // the same span of changes twice.
            lock (_debounce)
            {
                from = _lastTargetDoc;
                to = Store.Document;
                _lastTargetDoc = to;
            }
            // Only devices touched between the two documents are ticked, each with a cached
            // observation.
            await TickManyAsync(to.DevicesTouchedSince(from), _ => ObserveScope.Cached).ConfigureAwait(false);
        }

        private async Task TickManyAsync(IEnumerable<string> keys, Func<string, ObserveScope> scopeFor = null)
        {
            var tasks = new List<Task>();
            foreach (var key in keys)
            {
                // Keys the coordinator no longer has are skipped; with no scopeFor each tick gets
                // the default scope.
                if (!Coordinator.IsAttached(key)) continue;
                var k = key;
                var scope = scopeFor?.Invoke(k) ?? default(ObserveScope);
                // Each tick runs on the thread pool and waits for a _tickFanout permit; the call
                // completes when every tick has finished.
                tasks.Add(Task.Run(async () =>
                {
                    await _tickFanout.WaitAsync().ConfigureAwait(false);
                    try { await TickDeviceAsync(k, scope).ConfigureAwait(false); }
                    finally { _tickFanout.Release(); }
                }));
            }
            if (tasks.Count > 0) await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Walks each device's channel×group slots in windows of AuditSlotsPerPass. For example, 8
        /// channels and 12 groups give 96 slots; with 8 per pass the cursor goes 0, 8, …, 88 and
        /// then wraps to 0, so every slot is seen in 12 passes.
        /// </summary>
        private ObserveScope NextAuditScope(string deviceKey)
        {
            var perPass = System.Math.Max(1, AuditSlotsPerPass);
            // A device with no gateway is assumed to have 8 layered channels.
            var channels = GatewayFor(deviceKey)?.LayeredChannelCount ?? 8;
            var slots = System.Math.Max(1, channels * GroupId.All.Length);
            // The modulo keeps a stored cursor valid if the slot count shrank since the last pass.
            var start = _auditCursor.GetOrAdd(deviceKey, 0) % slots;
            _auditCursor[deviceKey] = (start + perPass) % slots;
            return ObserveScope.Window(start, System.Math.Min(perPass, slots));
        }

        /// <summary>
        /// Each call cancels the pending one, so only the last call within Debounce runs. For
        /// example, three edits 10 ms apart with a 25 ms debounce give one tick 25 ms after the
        /// third edit.
        /// </summary>
        private void Schedule(ref CancellationTokenSource slot, Action action)
        {
            if (Debounce <= TimeSpan.Zero)
            {
                action();
                return;
            }
            CancellationTokenSource cts;
            lock (_debounce)
            {
                slot?.Cancel();
                cts = slot = new CancellationTokenSource();
            }
            // The action runs on the default scheduler and is skipped if a later call cancelled
            // this delay.
            Task.Delay(Debounce, cts.Token).ContinueWith(t =>
            {
                if (!t.IsCanceled) action();
            }, TaskScheduler.Default);
        }

        public async Task TickAllAsync()
        {
            // The targeted-tick baseline moves to the current document, then every attached device
            // is ticked with the default scope.
            lock (_debounce) { _lastTargetDoc = Store.Document; }
            await TickManyAsync(Coordinator.Devices).ConfigureAwait(false);
        }

        public async Task TickDeviceAsync(string deviceKey, ObserveScope scope = default)
        {
            if (_disposed) return;
            // Any scope other than a window counts as interactive.
            var interactive = scope.Mode != ObserveScope.Kind.Window;
            // The count is raised before waiting on the gate, so a background tick already queued
            // sees it and yields.
            if (interactive) _interactiveWaiters.AddOrUpdate(deviceKey, 1, (_, c) => c + 1);
            var gate = _tickLocks.GetOrAdd(deviceKey, _ => new SemaphoreSlim(1, 1));
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                // Disposal is checked again after the wait, because it may have happened while
                // this tick was queued.
                if (_disposed) return;
                // Background ticks yield to interactive ones waiting on this device.
                if (!interactive && _interactiveWaiters.TryGetValue(deviceKey, out var waiting) && waiting > 0)
                {
                    if (IsVerify(scope)) ScheduleVerify(deviceKey);
                    return;
                }
                FirstSight firstSight;
                CancellationToken sessionCancellation;
                ValuesDecisionRequest pending;
                // With a question open, first sight is skipped. If that question has closed by the
                // time the lock is taken, the loop runs first sight again before ticking.
                while (true)
                {
                    var questionOpen = _pendingValuesDecision.ContainsKey(deviceKey);
                    firstSight = questionOpen ? FirstSight.Done : await ImportMembershipIfFirstSightAsync(deviceKey).ConfigureAwait(false);
                    // Pending ends the tick; something else will tick the device later, such as a
                    // retry, the audit, a readiness change or the end of a question.
                    if (firstSight == FirstSight.Pending) return;
                    lock (_valuesState)
                    {
                        if (_disposed || IsHeldForSessionLoad(deviceKey)) return;
                        sessionCancellation = _valuesSession.Token;
                        _pendingValuesDecision.TryGetValue(deviceKey, out pending);
                    }
                    // A question that closed meanwhile: first sight runs again.
                    if (!questionOpen || pending != null) break;
                }
                // Groups held back: those of the open question, or all legacy groups when first
                // sight gave up; otherwise nothing is held.
                var holdBack = pending != null
                    ? new Func<GroupId, bool>(g => pending.HeldGroups.Contains(g))
                    : firstSight == FirstSight.GivenUp
                        ? new Func<GroupId, bool>(g => _legacyGroups.ContainsKey(g.Value))
                        : null;
                var result = await Coordinator.TickDeviceAsync(deviceKey, sessionCancellation, scope, holdBack).ConfigureAwait(false);
                string Timing() => $"observe {result.ObserveElapsed.TotalMilliseconds:F0} ms ({result.Observed.ObservedLayers.Count} slot(s), {result.Observed.Source}, {scope.Mode}), apply {result.ApplyElapsed.TotalMilliseconds:F0} ms";
                // The unread blob that made first sight give up is now read.
                if (firstSight == FirstSight.GivenUp && result.Observed.IsReady
                    && ((ICollection<KeyValuePair<string, FirstSightDeferral>>)_firstSightGivenUp).Remove(new KeyValuePair<string, FirstSightDeferral>(deviceKey, FirstSightDeferral.BlobUnread)))
                    _ = TickDeviceAsync(deviceKey);
                // The first converged tick of a device is logged once; later converged ticks are
                // logged only when a wire observation covered slots.
                if (LogTicks && result.Intents.Count == 0 && _quietLogged.TryAdd(deviceKey, 0))
                    Console.WriteLine($"[Groups] {deviceKey} rev {Store.Document.Revision}: converged, nothing to apply (ready={result.Observed.IsReady}); {Timing()}");
                else if (LogTicks && result.Intents.Count == 0 && result.Observed.Source == ObservationSource.Wire && result.Observed.ObservedLayers.Count > 0)
                    Console.WriteLine($"[Groups] {deviceKey} rev {Store.Document.Revision}: quiet; {Timing()}");
                if (LogTicks && result.Intents.Count > 0)
                {
                    var title = $"[Groups] {deviceKey} rev {Store.Document.Revision}: {result.Execution.Outcome}, {result.Intents.Count} intent(s); {Timing()}";
                    // The console line lists up to 12 intents and the published log up to 200.
                    Console.WriteLine(title + " — " + string.Join("; ", result.Intents.Take(12).Select(i => i.ToString())));
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                    {
                        Title = title,
                        Details = string.Join(Environment.NewLine, result.Intents.Take(200).Select(i => i.ToString()))
                    });
                }
                Ticked?.Invoke(this, result);
                // A failed execution schedules a backoff retry; any other outcome resets the retry
                // count.
                if (result.Execution.Outcome == ExecutionOutcome.Failed) ScheduleRetry(deviceKey);
                else _retryCount.TryRemove(deviceKey, out _);
                // A cached tick that applied intents, or that saw member bits on slots it did not
                // observe, is followed by a verify.
                if (scope.Mode == ObserveScope.Kind.Cached && (result.Intents.Count > 0 || HasUnobservedMemberSlot(result.Observed)))
                    ScheduleVerify(deviceKey);
            }
            catch (OperationCanceledException) { }
            catch (KeyNotFoundException) { }
            catch (Exception ex)
            {
                Console.WriteLine($"[Groups] tick failed for {deviceKey}: {ex.GetType().Name}: {ex.Message}");
                _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Exception = ex,
                    Title = "[Groups] tick failed for " + deviceKey
                });
            }
            finally
            {
                // The gate is released first; the interactive count is then lowered and the entry
                // removed once it reaches zero.
                gate.Release();
                if (interactive && _interactiveWaiters.AddOrUpdate(deviceKey, 0, (_, c) => c - 1) <= 0)
                    _interactiveWaiters.TryRemove(deviceKey, out _);
            }
        }

        private void ScheduleVerify(string deviceKey)
        {
            // A VerifyAfterEdit of zero or less turns verification off.
            if (_disposed || VerifyAfterEdit <= TimeSpan.Zero) return;
            var cts = new CancellationTokenSource();
            // A newer verify replaces and cancels the pending one, so bursts give one verify after
            // the last edit.
            _verifyTimers.AddOrUpdate(deviceKey, cts, (_, old) =>
            {
                try { old.Cancel(); } catch (ObjectDisposedException) { }
                return cts;
            });
            Task.Delay(VerifyAfterEdit, cts.Token).ContinueWith(t =>
            {
                ((ICollection<KeyValuePair<string, CancellationTokenSource>>)_verifyTimers).Remove(new KeyValuePair<string, CancellationTokenSource>(deviceKey, cts));
                cts.Dispose();
                if (t.IsCanceled || _disposed) return;
                _ = TickDeviceAsync(deviceKey, VerifyScope);
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// An empty window, which IsVerify recognises so a yielded verify can be scheduled again.
        /// </summary>
        private static ObserveScope VerifyScope => ObserveScope.Window(0, 0);

        private static bool IsVerify(ObserveScope scope) => scope.Mode == ObserveScope.Kind.Window && scope.WindowCount == 0;

        /// <summary>
        /// True when a member bit points at a slot the observation did not cover. For example, bits
        /// 0x03 for a group with only channel 0 observed leave channel 1 unobserved.
        /// </summary>
        private static bool HasUnobservedMemberSlot(DeviceObservedState observed)
        {
            foreach (var kv in observed.MembershipBits)
            {
                for (int c = 0; c < observed.LayeredChannelCount; c++)
                    if ((kv.Value & (1 << c)) != 0 && !observed.WasObserved(new LayerKey(c, kv.Key)))
                        return true;
            }
            return false;
        }

        private void ScheduleRetry(string deviceKey)
        {
            // A RetryBackoffBase of zero or less turns retries off.
            if (_disposed || RetryBackoffBase <= TimeSpan.Zero) return;
            var attempt = _retryCount.AddOrUpdate(deviceKey, 1, (_, c) => c + 1);
            if (attempt > MaxImmediateRetries) return;
            var cap = TimeSpan.FromSeconds(30).Ticks;
            // The delay doubles from the base up to 30 s. With a 1 s base and 5 retries, attempts
            // 1 to 5 wait 1, 2, 4, 8 and 16 s; a sixth failure schedules nothing until a tick that
            // does not fail resets the count.
            var delay = TimeSpan.FromTicks(System.Math.Min(RetryBackoffBase.Ticks * (1L << (attempt - 1)), cap));
            Task.Delay(delay).ContinueWith(t =>
            {
                if (!_disposed) _ = TickDeviceAsync(deviceKey);
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Removes every member of this device on channels 0–7 from every group, marked as an
        /// import so no group is claimed as edited.
        /// </summary>
        private void ClearSavedMembership(string deviceKey)
        {
            _importingOnThisThread = true;
            try
            {
                Store.Update(d =>
                {
                    foreach (var kv in d.DeviceMembership(deviceKey))
                    {
                        for (int c = 0; c < 8; c++)
                            if ((kv.Value & (1 << c)) != 0)
                                d = d.RemoveMember(kv.Key, new ChannelRef(deviceKey, c));
                    }
                    return d;
                });
            }
            finally { _importingOnThisThread = false; }
        }

        private async Task<FirstSight> ImportMembershipIfFirstSightAsync(string deviceKey)
        {
            DaltetiaDeviceGateway gateway;
            long generation;
            try
            {
                // Checks made under the lock, in order: done, given up, virtual device, held for
                // session load, applied by the session. Only a device that passes all of them is
                // observed.
                lock (_valuesState)
                {
                    var held = IsHeldForSessionLoad(deviceKey);
                    if (!held && _imported.ContainsKey(deviceKey) && _valuesChecked.ContainsKey(deviceKey)) return FirstSight.Done;
                    if (!held && _firstSightGivenUp.ContainsKey(deviceKey)) return FirstSight.GivenUp;
                    // A virtual device whose membership is not persisted and was not seeded has
                    // its saved membership cleared once; first sight then ends, or waits while
                    // held.
                    if (!PersistVirtualMembership && _virtualDeviceKeys.ContainsKey(deviceKey) && !_seededFromClone.ContainsKey(deviceKey))
                    {
                        if (_imported.TryAdd(deviceKey, 0)) ClearSavedMembership(deviceKey);
                        _valuesChecked[deviceKey] = 0;
                        return held ? FirstSight.Pending : FirstSight.Done;
                    }
                    if (held) return FirstSight.Pending;
                    // A device the session applied has its membership from the session or its
                    // clone and needs no observation, unless legacy groups remain that its clone
                    // did not seed.
                    if (IsAppliedBySession(deviceKey) && (_legacyGroups.IsEmpty || _seededFromClone.ContainsKey(deviceKey)))
                    {
                        _imported[deviceKey] = 0;
                        _valuesChecked[deviceKey] = 0;
                        return FirstSight.Done;
                    }
                    // The gateway and generation are captured so that the state can be checked
                    // again after the observation is awaited.
                    gateway = GatewayFor(deviceKey);
                    generation = _valuesGeneration;
                }
            }
            finally { FlushDeferredPersist(); }
            // A missing or not-ready gateway lets the tick proceed without first sight; it runs
            // again on a later tick.
            if (gateway == null || !await gateway.IsReadyAsync(default(CancellationToken)).ConfigureAwait(false))
                return FirstSight.Done;
            DeviceObservedState observed;
            try
            {
                observed = await ObserveFirstSightAsync(gateway).ConfigureAwait(false);
            }
            catch (DeviceOfflineException) { return FirstSight.Done; }
            catch (DeviceIoException)
            {
                if (GiveUpFirstSight(deviceKey, FirstSightDeferral.ReadsFailing)) return FirstSight.GivenUp;
                ScheduleRetry(deviceKey);
                return FirstSight.Pending;
            }
            // An unread membership blob defers first sight; the deferral is logged once per device
            // until the limit makes it give up.
            if (!observed.IsReady)
            {
                if (_firstSightDeferredLogged.TryAdd(deviceKey, 0))
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                    {
                        Title = $"[Groups] first sight of {deviceKey} deferred: membership blob not read yet",
                        Details = $"{observed.ObservedLayers.Count} layer slot(s) observed; retried on the next tick or audit"
                    });
                return GiveUpFirstSight(deviceKey, FirstSightDeferral.BlobUnread) ? FirstSight.GivenUp : FirstSight.Pending;
            }
            _firstSightDeferredSince.TryRemove(deviceKey, out _);
            GroupValuesConflict question;
            try
            {
                lock (_valuesState)
                {
                    // Anything changed during the observation — a reload, disposal, a new gateway
                    // or a question opened by another tick — ends this attempt as Pending.
                    if (_disposed || generation != _valuesGeneration || !ReferenceEquals(GatewayFor(deviceKey), gateway)
                        || _pendingValuesDecision.ContainsKey(deviceKey))
                        return FirstSight.Pending;
                    // A device the session applied imports its observed membership without being
                    // asked about settings.
                    if (IsAppliedBySession(deviceKey))
                    {
                        ImportFirstSightMembership(deviceKey, observed);
                        _valuesChecked[deviceKey] = 0;
                        return FirstSight.Done;
                    }
                    var resolver = ResolveGroupValuesConflict;
                    var completed = new HashSet<GroupId>();
                    // With no question to ask, the observed membership is imported and first sight
                    // is complete.
                    question = NextValuesQuestion(deviceKey, observed, completed, CanAskAboutGroupValues());
                    if (question == null)
                    {
                        ImportFirstSightMembership(deviceKey, observed);
                        _valuesChecked[deviceKey] = 0;
                        return FirstSight.Done;
                    }
                    // The question is only asked when asking is possible, so the resolver captured
                    // here is not null. Ticks hold back the request's groups until
                    // ResolveConflictsAsync finishes it.
                    var request = new ValuesDecisionRequest(deviceKey, gateway, generation, _valuesSession.Token, resolver, observed);
                    request.HeldGroups = HeldGroupsFor(request, observed, completed);
                    _pendingValuesDecision[deviceKey] = request;
                    _ = ResolveConflictsAsync(request);
                }
            }
            finally { FlushDeferredPersist(); }
            // Logged after the lock and flush, so logging runs outside _valuesState.
            LogQuestionQueued(question);
            return FirstSight.Pending;
        }

        private void LogQuestionQueued(GroupValuesConflict c)
        {
            // Channels are shown 1-based: channel 0 reads as input 1.
            var title = $"[Groups] group {c.Group.Value} '{c.GroupName}': asking whether to use the settings from {c.DeviceName} input {c.SourceChannel + 1}";
            var details = $"{c.DeviceName} input {c.SourceChannel + 1}: {c.DeviceSummary}{Environment.NewLine}session: {c.SessionSummary}{Environment.NewLine}the device is not reconciled until answered";
            Console.WriteLine(title + " — " + details.Replace(Environment.NewLine, "; "));
            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation { Title = title, Details = details });
        }

        /// <summary>
        /// Done lets the tick proceed, Pending ends it, and GivenUp proceeds while holding legacy
        /// groups back.
        /// </summary>
        private enum FirstSight { Done, Pending, GivenUp }
        private enum FirstSightDeferral { BlobUnread, ReadsFailing }

        /// <summary>
        /// The first deferral records a start time and returns false until FirstSightDeferralLimit
        /// has passed. With the 2-minute default, deferrals at 0 s and 30 s keep waiting, and the
        /// first one at 120 s or later gives up. Giving up happens once per device.
        /// </summary>
        private bool GiveUpFirstSight(string deviceKey, FirstSightDeferral reason)
        {
            var since = _firstSightDeferredSince.GetOrAdd(deviceKey, _ => DateTime.UtcNow);
            if (DateTime.UtcNow - since < FirstSightDeferralLimit) return false;
            if (!_firstSightGivenUp.TryAdd(deviceKey, reason)) return false;
            _firstSightDeferredSince.TryRemove(deviceKey, out _);
            var why = reason == FirstSightDeferral.BlobUnread
                ? "membership blob still unread"
                : "layer reads keep failing";
            var title = $"[Groups] first sight of {deviceKey} gave up after {FirstSightDeferralLimit.TotalSeconds:F0} s ({why}): reconciling with the session's settings without asking";
            var details = reason == FirstSightDeferral.BlobUnread
                ? "provisional groups are held back until the membership blob is read, when first sight runs again"
                : "provisional groups are held back; first sight runs again when the device reconnects or the session is reloaded";
            Console.WriteLine(title);
            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation { Title = title, Details = details });
            return true;
        }

        /// A full observation while undecided legacy groups exist; otherwise
        /// an interactive one.
        private Task<DeviceObservedState> ObserveFirstSightAsync(DaltetiaDeviceGateway gateway) =>
            gateway.ObserveAsync(
                default(CancellationToken),
                _legacyGroups.IsEmpty ? ObserveScope.Interactive : ObserveScope.Full);

        /// <summary>Re-observes the device after an answer, interactively.</summary>
        private static Task<DeviceObservedState> ObserveAskedAsync(DaltetiaDeviceGateway gateway) =>
            gateway.ObserveAsync(default(CancellationToken), ObserveScope.Interactive);

        /// <summary>
        /// Runs once per device. It only adds members and only to legacy groups, so decided groups
        /// keep the session's membership.
        /// </summary>
        private void ImportFirstSightMembership(string deviceKey, DeviceObservedState observed)
        {
            if (_imported.ContainsKey(deviceKey)) return;
            var membership = FirstSightMembership.Of(observed);
            _importingOnThisThread = true;
            try
            {
                Store.Update(d =>
                {
                    foreach (var kv in membership)
                    {
                        if (!_legacyGroups.ContainsKey(kv.Key.Value))
                            continue;
                        for (int c = 0; c < observed.LayeredChannelCount; c++)
                            if ((kv.Value & (1 << c)) != 0)
                                d = d.AddMember(kv.Key, new ChannelRef(deviceKey, c));
                    }
                    return d;
                });
                // Recorded even with nothing found: absence of membership is
                // information too.
                _imported[deviceKey] = 0;
            }
            finally { _importingOnThisThread = false; }
            // Only a non-empty import is logged.
            if (membership.Count > 0)
            {
                var after = string.Join(" ", membership.OrderBy(kv => kv.Key).Select(kv => $"{kv.Key}=0x{kv.Value:X2}"));
                _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation { Title = $"[Groups] imported membership from device {deviceKey}", Details = after });
            }
        }


        /// <summary>
        /// Decision state is a group's values plus its member set; other record fields do not
        /// invalidate decisions.
        /// </summary>
        private static bool SameDecisionState(GroupSpec a, GroupSpec b) =>
            a.Values == b.Values && a.Members.SetEquals(b.Members);

        /// <summary>
        /// Starts from the groups already held, adds every candidate group, removes those
        /// completed, and then adds all legacy groups back, so legacy groups stay held even after
        /// completion.
        /// </summary>
        private ImmutableHashSet<GroupId> HeldGroupsFor(ValuesDecisionRequest request, DeviceObservedState observed, ISet<GroupId> completed)
        {
            var held = request.HeldGroups.ToBuilder();
            foreach (var c in DetectValueCandidates(request.DeviceKey, observed)) held.Add(c.Group);
            held.ExceptWith(completed);
            foreach (var g in _legacyGroups.Keys) held.Add(new GroupId(g));
            return held.ToImmutable();
        }

        /// <summary>
        /// A conflict counts only when the differing parameters include one that counts as an
        /// active overlay.
        /// </summary>
        private static bool HasValueConflict(GroupValuesConflict c) =>
            GroupValues.Diff(c.SessionValues, c.DeviceValues).Any(p => OverlayParams.CountsAsActiveOverlay(p));

        /// <summary>
        /// Bumping the version voids every remembered answer for the group, and those answers are
        /// also removed.
        /// </summary>
        private void InvalidateDecisions(GroupId group)
        {
            _groupDecisionVersions[group.Value]++;
            foreach (var key in _decidedConflicts.Keys.Where(k => k.Item1 == group.Value).ToList())
                _decidedConflicts.Remove(key);
        }

        /// <summary>
        /// The answer is keyed by the canonical device values and stamped with the current version
        /// and canonical session values, which NextValuesQuestion compares before reusing it.
        /// </summary>
        private void RememberDecision(GroupValuesConflict conflict, GroupValuesResolution resolution, GroupValues sessionValues)
        {
            _decidedConflicts[(conflict.Group.Value, Defaults.Canonical(conflict.DeviceValues))] =
                new ValuesDecision(resolution, _groupDecisionVersions[conflict.Group.Value], Defaults.Canonical(sessionValues));
        }

        /// <summary>
        /// Goes through the candidates in order. A remembered answer whose version and session
        /// values still match is applied again. A real conflict becomes the returned question when
        /// asking is possible, otherwise it is logged as kept. Every group except the one returned
        /// and the other conflicts still to be asked goes into completed.
        /// </summary>
        private GroupValuesConflict NextValuesQuestion(string deviceKey, DeviceObservedState observed, HashSet<GroupId> completed, bool canAsk)
        {
            GroupValuesConflict first = null;
            foreach (var c in DetectValueCandidates(deviceKey, observed))
            {
                if (completed.Contains(c.Group)) continue;
                var current = Store.Document[c.Group];
                if (_decidedConflicts.TryGetValue((c.Group.Value, Defaults.Canonical(c.DeviceValues)), out var decision)
                    && decision.Version == _groupDecisionVersions[c.Group.Value]
                    && decision.SessionValues == Defaults.Canonical(current.Values))
                {
                    ApplyValuesDecision(c, decision.Resolution, current, decision.Version);
                }
                else if (HasValueConflict(c))
                {
                    if (canAsk)
                    {
                        first = first ?? c;
                        continue;
                    }
                    LogConflict(c, GroupValuesResolution.KeepSessionValues,
                        ResolveGroupValuesConflict == null ? "no prompt available" : "asking is turned off");
                }
                completed.Add(c.Group);
            }
            return first;
        }

        /// <summary>
        /// A group counts as edited if its decision version moved, its values differ from the
        /// snapshot, or its members differ from both the snapshot and the last decision document.
        /// </summary>
        private bool WasGroupEdited(GroupSpec askedAgainst, GroupSpec current, long version) =>
            version != _groupDecisionVersions[current.Id.Value]
            || current.Values != askedAgainst.Values
            || (!current.Members.SetEquals(askedAgainst.Members)
                && !current.Members.SetEquals(_lastDecisionDocument[current.Id].Members));

        /// <summary>
        /// Edits are re-checked inside the update function against the group being updated. Only an
        /// unedited group answered with UseDeviceValues changes: its values are set, and the
        /// offered channels join it unless it is legacy.
        /// </summary>
        private void ApplyValuesDecision(GroupValuesConflict c, GroupValuesResolution resolution, GroupSpec askedAgainst, long version)
        {
            var edited = version != _groupDecisionVersions[c.Group.Value];
            GroupsDocument after;
            _importingOnThisThread = true;
            try
            {
                after = Store.Update(d =>
                {
                    edited = WasGroupEdited(askedAgainst, d[c.Group], version);
                    if (edited || resolution != GroupValuesResolution.UseDeviceValues) return d;
                    d = d.SetValues(c.Group, c.DeviceValues);
                    if (!_legacyGroups.ContainsKey(c.Group.Value))
                    {
                        foreach (var channel in c.Channels)
                            d = d.AddMember(c.Group, new ChannelRef(c.DeviceKey, channel));
                    }
                    return d;
                });
            }
            finally { _importingOnThisThread = false; }
            // An edit made while the question was open wins and is logged as kept.
            if (edited)
            {
                LogConflict(c, GroupValuesResolution.KeepSessionValues, "the group was edited while the question was open; the edit stands");
            }
            else
            {
                // When the values really changed, older answers for the group are voided first, so
                // the one remembered next carries the new version.
                if (resolution == GroupValuesResolution.UseDeviceValues && askedAgainst.Values != after[c.Group].Values)
                    InvalidateDecisions(c.Group);
                RememberDecision(c, resolution, after[c.Group].Values);
                LogConflict(c, resolution, "as answered");
            }
        }

        /// <summary>
        /// One candidate per group where observed layers of this device show
        /// overlay settings or membership, offering the channels that share the
        /// representative values.
        /// </summary>
        private List<GroupValuesConflict> DetectValueCandidates(string deviceKey, DeviceObservedState observed)
        {
            var doc = Store.Document;
            var conflicts = new List<GroupValuesConflict>();
            foreach (var group in GroupId.All)
            {
                var want = Defaults.Canonical(doc[group].Values);
                var layers = Enumerable.Range(0, observed.LayeredChannelCount)
                    .Where(ch => observed.WasObserved(new LayerKey(ch, group))
                              && (observed.ValuesAt(new LayerKey(ch, group)).HasActiveOverlay || observed.HasBit(ch, group)))
                    .ToList();
                if (layers.Count == 0) continue;
                var optedIn = layers.Where(ch => GroupValues.Diff(want, observed.ValuesAt(new LayerKey(ch, group))).Any(p => OverlayParams.CountsAsActiveOverlay(p))).ToList();
                // When no channel differs, all of the seen channels form the pool, so a group is
                // still reported for its membership.
                var pool = optedIn.Count > 0 ? optedIn : layers;
                var representative = observed.ValuesAt(new LayerKey(pool[0], group));
                var offeredValues = Defaults.Canonical(representative);
                var offered = pool.Where(ch => Defaults.Canonical(observed.ValuesAt(new LayerKey(ch, group))) == offeredValues).ToList();
                var otherChannels = pool.Except(offered).ToList();
                conflicts.Add(new GroupValuesConflict(
                    group, doc[group].Presentation.Name,
                    deviceKey, DeviceDisplayName(deviceKey), DeviceLabel(deviceKey), offered, offered[0],
                    representative,
                    want,
                    _legacyGroups.ContainsKey(group.Value),
                    GroupValuesSummary.Describe(representative, Defaults),
                    GroupValuesSummary.Describe(want, Defaults),
                    GroupValuesSummary.DescribeDifferences(want, representative, Defaults))
                {
                    OfferedChannelsAreMembers = offered.All(ch => doc[group].HasMember(new ChannelRef(deviceKey, ch))),
                    OtherChannels = otherChannels
                });
            }
            return conflicts;
        }

        /// <summary>
        /// Uses the device name, falling back to the OEM model name, followed by the key in
        /// parentheses; the bare key is returned when neither name is present.
        /// </summary>
        private string DeviceDisplayName(string deviceKey)
        {
            var info = GatewayFor(deviceKey)?.Device?.DeviceInfo;
            var name = info?.DeviceName;
            if (string.IsNullOrWhiteSpace(name)) name = info?.OemModelName;
            return string.IsNullOrWhiteSpace(name)
                ? deviceKey
                : name + " (" + deviceKey + ")";
        }

        /// <summary>
        /// Uses the device name; otherwise the OEM model name, or "Drive module", with the device
        /// handle when device information exists.
        /// </summary>
        private string DeviceLabel(string deviceKey)
        {
            var info = GatewayFor(deviceKey)?.Device?.DeviceInfo;
            if (!string.IsNullOrWhiteSpace(info?.DeviceName)) return info.DeviceName;
            var model = string.IsNullOrWhiteSpace(info?.OemModelName) ? "Drive module" : info.OemModelName;
            return info == null ? model : $"{model} ({info.DeviceHandle})";
        }

        /// <summary>
        /// A request belongs to the current session while the runtime is not disposed, its
        /// generation matches and its token is not cancelled.
        /// </summary>
        private bool IsCurrentSession(ValuesDecisionRequest request) =>
            !_disposed && request.Generation == _valuesGeneration && !request.Cancellation.IsCancellationRequested;

        /// <summary>
        /// Owning also requires that this exact request is still the pending one and that the
        /// gateway has not been replaced.
        /// </summary>
        private bool OwnsDecision(ValuesDecisionRequest request) =>
            IsCurrentSession(request)
            && _pendingValuesDecision.TryGetValue(request.DeviceKey, out var pending)
            && ReferenceEquals(pending, request)
            && ReferenceEquals(GatewayFor(request.DeviceKey), request.Gateway);

        /// <summary>
        /// Asks a device's questions one at a time. Each round takes the device's tick lock to pick
        /// a question, releases it while the answer is awaited so ticks can run with held groups,
        /// then takes it again to re-observe and apply.
        /// </summary>
        private async Task ResolveConflictsAsync(ValuesDecisionRequest request)
        {
            bool entered = false;
            bool retick = false;
            var completed = new HashSet<GroupId>();
            var observed = request.Initial;
            var tickLock = _tickLocks.GetOrAdd(request.DeviceKey, _ => new SemaphoreSlim(1, 1));
            try
            {
                // Waits behind every other device's questions; a session reload cancels the wait.
                await _valuesDecisionQueue.WaitAsync(request.Cancellation).ConfigureAwait(false);
                entered = true;
                while (true)
                {
                    GroupValuesConflict question;
                    await tickLock.WaitAsync(request.Cancellation).ConfigureAwait(false);
                    GroupSpec askedAgainst;
                    long version;
                    try
                    {
                        lock (_valuesState)
                        {
                            if (!OwnsDecision(request)) return;
                        }
                        if (!observed.IsReady) return;
                        try
                        {
                            lock (_valuesState)
                            {
                                if (!OwnsDecision(request)) return;
                                question = NextValuesQuestion(request.DeviceKey, observed, completed, CanAskAboutGroupValues());
                                request.HeldGroups = HeldGroupsFor(request, observed, completed);
                                // No question is left: the membership is imported, and a tick is
                                // queued during cleanup so the device reconciles without held
                                // groups.
                                if (question == null)
                                {
                                    ImportFirstSightMembership(request.DeviceKey, observed);
                                    _valuesChecked[request.DeviceKey] = 0;
                                    retick = true;
                                    return;
                                }
                                // The group record and decision version at asking time, used later
                                // to detect an edit made while the question was open.
                                askedAgainst = Store.Document[question.Group];
                                version = _groupDecisionVersions[question.Group.Value];
                            }
                        }
                        finally { FlushDeferredPersist(); }
                    }
                    finally { tickLock.Release(); }

                    GroupValuesResolution resolution;
                    try
                    {
                        request.Cancellation.ThrowIfCancellationRequested();
                        resolution = await AwaitValuesAnswerAsync(
                            request.Resolver(question, request.Cancellation), request.Cancellation).ConfigureAwait(false);
                    }
                    catch (Exception) when (request.Cancellation.IsCancellationRequested) { return; }
                    catch (Exception ex)
                    {
                        resolution = GroupValuesResolution.KeepSessionValues;
                        _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                        {
                            Exception = ex,
                            Title = $"[Groups] asking about group {question.Group.Value} settings on {question.DeviceName} failed; keeping the session's"
                        });
                    }

                    await tickLock.WaitAsync(request.Cancellation).ConfigureAwait(false);
                    try
                    {
                        lock (_valuesState)
                        {
                            // An answer arriving after a reload is discarded; one that merely lost
                            // ownership is still remembered when the group was not edited.
                            if (!IsCurrentSession(request)) return;
                            if (!OwnsDecision(request))
                            {
                                // Even a stale answer has value: it remains correct
                                // for the group text it was asked against, so the
                                // device settling on that text later causes no
                                // second question. Any group edit rejects it.
                                var now = Store.Document[question.Group];
                                if (!WasGroupEdited(askedAgainst, now, version))
                                    RememberDecision(question, resolution, askedAgainst.Values);
                                return;
                            }
                        }

                        // Re-observed after the answer, so the decision is applied to what the
                        // device shows now.
                        observed = await ObserveAskedAsync(request.Gateway).ConfigureAwait(false);
                        try
                        {
                            lock (_valuesState)
                            {
                                if (!OwnsDecision(request)) return;
                                // A device that is no longer ready gets its answer remembered for
                                // later, and resolution stops.
                                if (!observed.IsReady)
                                {
                                    var now = Store.Document[question.Group];
                                    if (!WasGroupEdited(askedAgainst, now, version))
                                        RememberDecision(question, resolution, askedAgainst.Values);
                                    return;
                                }
                                var fresh = DetectValueCandidates(request.DeviceKey, observed)
                                    .FirstOrDefault(c => c.Group == question.Group);
                                // If the device changed since the question — the group is gone,
                                // its values differ or the offered channels moved — the group is
                                // not completed and the loop asks again.
                                if (fresh == null
                                    || Defaults.Canonical(fresh.DeviceValues) != Defaults.Canonical(question.DeviceValues)
                                    || !fresh.Channels.SequenceEqual(question.Channels))
                                    continue;
                                ApplyValuesDecision(fresh, resolution, askedAgainst, version);
                                completed.Add(question.Group);
                                request.HeldGroups = HeldGroupsFor(request, observed, completed);
                            }
                        }
                        finally { FlushDeferredPersist(); }
                    }
                    finally { tickLock.Release(); }
                }
            }
            catch (OperationCanceledException) when (request.Cancellation.IsCancellationRequested) { }
            catch (DeviceOfflineException) { }
            catch (DeviceIoException) { }
            catch (Exception ex)
            {
                _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Exception = ex,
                    Title = $"[Groups] resolving settings for {request.DeviceKey} failed"
                });
            }
            finally
            {
                // Cleanup takes the tick lock without cancellation. It removes only this request,
                // and a tick is queued only if the removal succeeded, the session is current and
                // the device is still attached.
                await tickLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    lock (_valuesState)
                    {
                        var removed = ((ICollection<KeyValuePair<string, ValuesDecisionRequest>>)_pendingValuesDecision)
                            .Remove(new KeyValuePair<string, ValuesDecisionRequest>(request.DeviceKey, request));
                        retick &= removed && IsCurrentSession(request) && Coordinator.IsAttached(request.DeviceKey);
                    }
                }
                finally { tickLock.Release(); }
                // The queue is released only when it was entered, so a wait cancelled before entry
                // does not release a permit.
                if (entered) _valuesDecisionQueue.Release();
                if (retick) _ = TickDeviceAsync(request.DeviceKey);
            }
        }

        /// <summary>
        /// Waits for the answer or for cancellation, whichever comes first. An
        /// abandoned answer's fault is still observed.
        /// </summary>
        private static async Task<T> AwaitValuesAnswerAsync<T>(Task<T> answer, CancellationToken cancellation)
        {
            // Continuations run asynchronously, so the cancellation callback never runs this
            // method's code inline.
            var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (cancellation.Register(() => cancelled.TrySetResult(true)))
            {
                if (await Task.WhenAny(answer, cancelled.Task).ConfigureAwait(false) != answer)
                {
                    // When cancellation wins, a continuation reads the answer's exception if it
                    // later faults, so the exception does not go unobserved.
                    _ = answer.ContinueWith(
                        t => { _ = t.Exception; },
                        CancellationToken.None,
                        TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
                        TaskScheduler.Default);
                }
                // Cancellation is thrown even if the answer finished at the same moment.
                cancellation.ThrowIfCancellationRequested();
                return await answer.ConfigureAwait(false);
            }
        }

        private void LogConflict(GroupValuesConflict c, GroupValuesResolution resolution, string reason)
        {
            var outcome = resolution == GroupValuesResolution.UseDeviceValues
                ? $"using the settings from {c.DeviceName} input {c.SourceChannel + 1}"
                : "kept the session's settings";
            var title = $"[Groups] group {c.Group.Value} '{c.GroupName}': {outcome} ({reason})";
            var details = $"{c.DeviceName} input {c.SourceChannel + 1}: {c.DeviceSummary}{Environment.NewLine}session: {c.SessionSummary}";
            Console.WriteLine(title + " — " + details.Replace(Environment.NewLine, "; "));
            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation { Title = title, Details = details });
        }

        private sealed record ValuesDecision(
            GroupValuesResolution Resolution,
            long Version,
            GroupValues SessionValues);

        /// <summary>
        /// The request's state for one device's questions; HeldGroups is volatile because ticks
        /// read it while the resolver replaces it.
        /// </summary>
        private sealed class ValuesDecisionRequest
        {
            public readonly string DeviceKey;
            public readonly DaltetiaDeviceGateway Gateway;
            public readonly long Generation;
            public readonly CancellationToken Cancellation;
            public readonly Func<GroupValuesConflict, CancellationToken, Task<GroupValuesResolution>> Resolver;
            public readonly DeviceObservedState Initial;
            public volatile ImmutableHashSet<GroupId> HeldGroups = ImmutableHashSet<GroupId>.Empty;

            public ValuesDecisionRequest(string deviceKey, DaltetiaDeviceGateway gateway, long generation,
                CancellationToken cancellation, Func<GroupValuesConflict, CancellationToken, Task<GroupValuesResolution>> resolver,
                DeviceObservedState initial)
            {
                DeviceKey = deviceKey;
                Gateway = gateway;
                Generation = generation;
                Cancellation = cancellation;
                Resolver = resolver;
                Initial = initial;
            }
        }

        /// <summary>
        /// With no resolver, no question is asked: conflicts keep the session's settings and are
        /// logged.
        /// </summary>
        public Func<GroupValuesConflict, CancellationToken, Task<GroupValuesResolution>> ResolveGroupValuesConflict { get; set; }

        /// <summary>
        /// A null predicate means asking is enabled whenever a resolver is set.
        /// </summary>
        public Func<bool> GroupValuesQuestionEnabled { get; set; }

        /// <summary>
        /// True when a settings prompt is both wanted and able to be answered.
        /// </summary>
        private bool CanAskAboutGroupValues() =>
            ResolveGroupValuesConflict != null && (GroupValuesQuestionEnabled == null || GroupValuesQuestionEnabled());

        /// <summary>
        /// Only the first call has an effect. Under the lock it marks the runtime disposed, bumps
        /// the generation and drops open questions and remembered answers. It then cancels the
        /// session, the audit and the verify timers, unsubscribes, removes every device and
        /// disposes the coordinator.
        /// </summary>
        public void Dispose()
        {
            lock (_valuesState)
            {
                if (_disposed) return;
                _disposed = true;
                _valuesGeneration++;
                _pendingValuesDecision.Clear();
                _decidedConflicts.Clear();
            }
            _valuesSession.Cancel();
            try { _auditCts?.Cancel(); _auditCts?.Dispose(); } catch { }
            foreach (var cts in _verifyTimers.Values.ToList())
                try { cts.Cancel(); } catch (ObjectDisposedException) { }
            Store.Changed -= OnStoreChanged;
            _session.SessionDataApplied -= OnSessionDataApplied;
            if (_clonesApplied != null) _eva.GetEvent<Host.Infrastructure.Events.SessionDeviceClonesAppliedEvent>().Unsubscribe(_clonesApplied);
            foreach (var sup in new IDeviceSupervisorProvider[] { _supervisors?.Physical, _supervisors?.Virtual })
            {
                if (sup == null) continue;
                sup.NewDeviceFound -= OnNewDevice;
                sup.NewFallbackDeviceFound -= OnNewFallbackDevice;
                sup.TerminateDevice -= OnTerminateDevice;
            }
            foreach (var d in _gateways.Keys.ToList()) RemoveDevice(d);
            Coordinator.Dispose();
        }

    }
}
