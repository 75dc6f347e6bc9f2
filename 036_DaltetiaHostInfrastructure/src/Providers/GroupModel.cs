using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Groups.Core;
using Daltetia.Host.Infrastructure.Providers.Groups;
using Daltetia.Tune.Charting.Providers;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// A group's mixer-facing model. This is a thin projection over the groups runtime: its setters
    /// write the groups store, its values are derived from the store's document, and membership and
    /// the channel set are owned by the runtime (<see cref="GroupsRuntime"/>), not set from here.
    /// </summary>
    [Export(typeof(GroupModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [DebuggerDisplay("Group No: #{GroupNumber}, {Name, nq}  {Gain}dB {DelayTime}ms  [{ParticipationLevel,nq}]  Group Active:{IsActivated,nq} Ready:{IsReady,nq}")]
    public sealed class GroupModel : IDisposable, IGroupContributor
    {
        [ImportingConstructor]
        internal GroupModel(GroupsRuntime runtime, IEventAggregator eva,
                            ExportFactory<SafeInvokerProvider> safeInvokerProviderFactory)
        {
            // Only the runtime is mandatory; a null event aggregator is tolerated, because every
            // publish goes through ?.
            _runtime = runtime ?? throw new ArgumentNullException(nameof(runtime));
            _eva = eva;

            // The export lifetime is owned here and disposed in Dispose, which also releases the
            // invoker taken from it.
            _safeInvokerLtc = safeInvokerProviderFactory.CreateExport();
            _safeInvoker = _safeInvokerLtc.Value;
        }

        // -------------------------------------------------------------------------------------
        // Dependencies and immutable identity. These exist before Init and never reassign.
        // -------------------------------------------------------------------------------------

        private readonly GroupsRuntime _runtime;
        private readonly IEventAggregator _eva;
        private readonly SafeInvokerProvider _safeInvoker;
        private readonly ExportLifetimeContext<SafeInvokerProvider> _safeInvokerLtc;

        // Set once by Init() before any other access; plain (unsynchronized) reads thereafter.
        private GroupId _id;
        // Plain (unsynchronized) reads; Project/Init replace it on the dispatcher.
        private GroupSpec _spec;
        private bool _initialised;
        private bool _disposed;

        // ObservedGroupsStore can re-raise for the same revision; only strictly newer ones project.
        private long _projectedRevision;
        /// <summary>
        /// The last published (participation, members, offline, dormant) tuple.
        /// MembershipStatusChanged fires only when one of the four differs.
        /// </summary>
        private (GroupParticipationLevel Participation, int Members, int Offline, int Dormant) _status;

        /// <summary>
        /// Guards _announced only. Change events are raised after the lock is released.
        /// </summary>
        private readonly object _sync = new object();
        // The channel each member ref was last announced with.
        private readonly Dictionary<ChannelRef, IInputChannel> _announced = new Dictionary<ChannelRef, IInputChannel>();

        // -------------------------------------------------------------------------------------
        // Public, storage-free reads (no lock, dispatcher thread)
        // -------------------------------------------------------------------------------------

        public event EventHandler<GroupMuteChangedEventArgs> MuteChanged;
        /// <summary>The group's mute. Membership is a separate axis — <see cref="ParticipationLevel"/>.</summary>
        public bool IsMuted { get => Spec.Values.IsMuted; set => SetValue(OverlayParam.Mute, value ? 1 : 0); }

        public event EventHandler<GroupGainChangedEventArgs> GainChanged;
        public double Gain { get => ValueOf(OverlayParam.Gain); set => SetValue(OverlayParam.Gain, value); }

        public event EventHandler<GroupDelayChangedEventArgs> DelayChanged;
        public double DelayTime { get => ValueOf(OverlayParam.Delay); set => SetValue(OverlayParam.Delay, value); }

        public event EventHandler Activated;
        public event EventHandler Deactivated;
        /// <summary>Mixer presentation state — deactivating hides the group without touching its members.</summary>
        public bool IsActivated
        {
            get => Spec.IsActivated;
            set
            {
                // An unchanged value writes nothing and logs nothing. Activated/Deactivated are
                // not raised here; Project raises them once the store change comes back.
                if (Spec.IsActivated == value) return;
                _eva?.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                {
                    Title = $"Group [{GroupNumber}] {(value ? "Activated" : "Deactivated")}",
                });
                SetPresentation(p => p with { IsVisible = value });
            }
        }

        public event EventHandler<GroupNameChangedEventArgs> NameChanged;
        public string Name
        {
            get => Spec.Presentation.Name;
            set
            {
                // Null is stored as empty, and longer names are cut to the cap, e.g. 30 characters
                // keep the first 25.
                var name = value ?? string.Empty;
                if (name.Length > MaxNameLength) name = name.Substring(0, MaxNameLength);
                SetPresentation(p => p with { Name = name });
            }
        }

        public event EventHandler<GroupColorChangedEventArgs> ColorChanged;
        public string Color { get => Spec.Presentation.Color; set => SetPresentation(p => p with { Color = value }); }

        public event EventHandler<GroupPositionChangedEventArgs> PositionChanged;
        public Point Position
        {
            get => new Point(Spec.Presentation.X, Spec.Presentation.Y);
            set => SetPresentation(p => p with { X = value.X, Y = value.Y });
        }

        /// <summary>
        /// Mixer-panel order, persisted in the groups document so the operator's arrangement
        /// survives restart.
        /// </summary>
        public int MixerPosition
        {
            get => Spec.Presentation.MixerPosition;
            set => SetPresentation(p => p with { MixerPosition = value });
        }

        public event EventHandler<GroupParticipationLevelChangedEventArgs> ParticipationLevelChanged;
        /// <summary>
        /// Starts at None, so a first computation that also yields None raises no
        /// ParticipationLevelChanged.
        /// </summary>
        private GroupParticipationLevel _participationLevel = GroupParticipationLevel.None;
        public GroupParticipationLevel ParticipationLevel => _participationLevel;

        public event EventHandler MembershipStatusChanged;
        /// <summary>Raised on the dispatcher when a member's channel is announced.</summary>
        public event EventHandler<ChannelAddedEventArgs> ChannelAdded;
        public event EventHandler<ChannelRemovedEventArgs> ChannelRemoved;
        public event EventHandler Busy;
        public event EventHandler Ready;

        /// <summary>
        /// Starts true, so the first recompute raises Busy only if a present drive has pending
        /// writes. With no present drives the group stays ready.
        /// </summary>
        private bool _isReady = true;
        /// <summary>No present member drive has pending writes left.</summary>
        public bool IsReady => _isReady;
        public IEnumerable<GroupCurveParamsBase> CurveParams => _curveParams;
        private IReadOnlyCollection<GroupCurveParamsBase> _curveParams = Array.Empty<GroupCurveParamsBase>();

        public SummedFrequencyResponseCollection SummedFrequencyResponse { get; private set; }

        // The persisted group number.
        public int GroupNumber => _id.Value;
        /// <summary>
        /// Members whose drive module is currently present.
        /// </summary>
        public int MemberCount => Spec.Members.Count(m => _runtime.Coordinator.IsAttached(m.DeviceKey));

        /// <summary>
        /// Members whose drive module is not currently present. Cleared on operator confirm
        /// (<see cref="RemoveDormantMembers"/>).
        /// </summary>
        public int DormantMemberCount => Spec.Members.Count(m => !_runtime.Coordinator.IsAttached(m.DeviceKey));

        /// <summary>The dormant members themselves — pair with <see cref="DormantMemberCount"/>.</summary>
        public IReadOnlyCollection<ChannelRef> DormantMembers =>
            Spec.Members.Where(m => !_runtime.Coordinator.IsAttached(m.DeviceKey)).ToList();

        /// <summary>
        /// Members whose drive is present but has not reported a ready state.
        /// </summary>
        public int OfflineMemberCount => Spec.Members.Count(m => IsOfflineMember(m));

        /// <summary>
        /// An attached drive with no observation yet fails the pattern, so it counts as offline.
        /// </summary>
        private bool IsOfflineMember(ChannelRef m)
        {
            return _runtime.Coordinator.IsAttached(m.DeviceKey) &&
                   _runtime.Coordinator.LastObserved(m.DeviceKey) is not { IsReady: true };
        }

        /// <summary>
        /// Stored-name length cap.
        /// </summary>
        public static int MaxNameLength => 25;

        public IReadOnlyList<IQuantisedItem> GainQuantisedValues { get; private set; }
        public IReadOnlyList<IQuantisedItem> DelayQuantisedValues { get; private set; }

        public IEnumerable<Graphing.Services.FrequencyResponseCollection> FrequencyResponses { get; internal set; }

        /// <summary>Store order, each key resolved through the runtime's channels. Members whose
        /// channel objects are not attached are absent.</summary>
        public List<IInputChannel> CopyAllMembers() =>
            Spec.Members.OrderBy(m => m)
                .Select(_runtime.Channels.Resolve)
                .Where(c => c is not null)
                .ToList();

        /// <summary>
        /// The group's raw membership as stable refs.
        /// </summary>
        public IReadOnlyCollection<ChannelRef> Members => Spec.Members;

        /// <summary>
        /// Removes the dormant members (<see cref="DormantMemberCount"/>), persisted immediately, and
        /// echoes the removed identities to the log — operator-confirmed cleanup, not automatic.
        /// </summary>
        public void RemoveDormantMembers()
        {
            // Materialised once, so the removal set, the logged count and the log details all
            // describe the same members.
            var dormant = DormantMembers;
            if (dormant.Count == 0) return;

            var id = _id;
            // All removals fold into a single store update, so subscribers see one document change
            // rather than one per member.
            _runtime.Store.Update(d => dormant.Aggregate(d, (doc, m) => doc.RemoveMember(id, m)));
            var message = $"Group [{GroupNumber}] forgot {dormant.Count} member(s) on drive modules that are not present";
            Console.WriteLine($"[Groups] {message}: {string.Join(", ", dormant)}");
            _eva?.GetEvent<InsertInfoEvent>().Publish(new LogInformation { Title = message, Details = string.Join(Environment.NewLine, dormant) });
        }

        /// <summary>
        /// Return to pool: removes every member — live, dormant and offline alike — and restores the
        /// value defaults. The group itself survives: its number, name, colour and position are
        /// presentation, which this does not touch.
        /// </summary>
        public void ClearForReturnToPool()
        {
            var id = _id;
            // The member list is copied before folding because each RemoveMember yields a new
            // document. Values are reset in the same update; presentation is left as it is.
            _runtime.Store.Update(d => d[id].Members.ToList()
                .Aggregate(d, (doc, m) => doc.RemoveMember(id, m, true))
                .SetValues(id, GroupValues.Default));
        }

        /// <summary>
        /// Restores the mixing defaults (gain/delay/mute).
        /// </summary>
        public void ResetValuesToDefault()
        {
            var id = _id;
            _runtime.Store.Update(d => d.SetValues(id, GroupValues.Default));
        }

        // -------------------------------------------------------------------------------------
        // Wiring (runtime-facing)
        // -------------------------------------------------------------------------------------

        internal GroupId Id => _id;
        /// <summary>
        /// Before Init, or if the document has no entry, an empty spec for the current id stands
        /// in, so the getters never see null.
        /// </summary>
        internal GroupSpec Spec => _spec ?? GroupSpec.Empty(_id);

        /// <summary>
        /// Called once after composition: sets the identity, quantised values and curve params, then
        /// subscribes to the runtime.
        /// </summary>
        internal void Init(int groupNo,
                           IReadOnlyList<IQuantisedItem> gainQuantizedValues,
                           IReadOnlyList<IQuantisedItem> delayQuantizedValues,
                           IReadOnlyList<GroupCurveParamsBase> eqModels)
        {
            // A second Init would subscribe every handler twice and rebind the curves.
            if (_initialised) throw new InvalidOperationException("Init called twice.");
            _initialised = true;
            _id = new GroupId(groupNo);

            GainQuantisedValues = gainQuantizedValues;
            DelayQuantisedValues = delayQuantizedValues;
            SummedFrequencyResponse = new SummedFrequencyResponseCollection($"Group {groupNo} summed response", _eva);

            // Curve params bind to the group once it has its identity.
            _curveParams = eqModels;
            // Curves bind after _id is set, so a curve that reads the group during Bind sees its
            // identity.
            foreach (var curve in eqModels)
                curve.Bind(this);

            // The initial snapshot raises no change events. Later projections diff against it.
            _spec = _runtime.Store.Document[_id];

            // Subscribed only after _spec is set, so the first projected change has a baseline to
            // diff.
            _runtime.Store.Changed += OnStoreChanged;
            _runtime.Ticked += OnTicked;
            _runtime.Channels.Changed += OnChannelsChanged;

            // Posted because ChannelAdded and readiness events must fire on the dispatcher, and
            // Init may run elsewhere.
            GroupsUiMarshaller.Post(() =>
            {
                AnnounceMembers();
                RecomputeReadiness();
            });
        }

        // ---------------------------------------------------------------------------------
        // Store → projection. The one mutation path (SetValues/SetPresentation/membership).
        // ---------------------------------------------------------------------------------

        internal double ValueOf(OverlayParam param) => _runtime.Defaults.ToUnits(param, Spec.Values[param]);

        internal void SetValue(OverlayParam param, double units)
        {
            var id = _id;
            // Converted once, outside the update lambda, which may be applied to whatever document
            // is current.
            var document = _runtime.Defaults.ToDocument(param, units);
            _runtime.Store.Update(d => d.UpdateValues(id, v => v.With(param, document)));
        }

        private void SetPresentation(Func<GroupPresentation, GroupPresentation> change)
        {
            var id = _id;
            // The change is applied to the document inside the update, not to the cached _spec, so
            // it composes with writes not yet projected here.
            _runtime.Store.Update(d => d.SetPresentation(id, change(d[id].Presentation)));
        }

        /// <summary>
        /// The raise is marshalled to the dispatcher and re-reads the store there, so the handlers
        /// always see the latest document and a burst of changes collapses to one delivery.
        /// Disposed-guarded: a posted raise never fires into a disposed group.
        /// </summary>
        private void OnStoreChanged(object sender, GroupsDocument doc)
        {
            if (_disposed) return;
            // The revision is captured at raise time. The posted work projects the store's current
            // document, not this doc.
            var revision = doc.Revision;
            GroupsUiMarshaller.Post(() =>
            {
                if (_disposed) return;
                // The CAS loop advances _projectedRevision only forward. A post for revision 7
                // that runs after 8 has projected returns without projecting.
                long projected;
                do
                {
                    projected = Volatile.Read(ref _projectedRevision);
                    if (revision <= projected) return;
                }
                while (Interlocked.CompareExchange(ref _projectedRevision, revision, projected) != projected);
                // Dispose may have run between the check at the top of the post and here.
                if (!_disposed) Project(_runtime.Store.Document[_id]);
            });
        }

        private void OnChannelsChanged(object sender, EventArgs e) =>
            GroupsUiMarshaller.Post(() =>
            {
                if (_disposed) return;
                AnnounceMembers();
                RecomputeReadiness();
            });

        /// <summary>
        /// Marshalled explicitly to the dispatcher, where the subscribers run.
        /// </summary>
        private void OnTicked(object sender, DeviceTickResult e) =>
            GroupsUiMarshaller.Post(() =>
            {
                if (_disposed) return;
                RecomputeReadiness();
            });

        /// <summary>Dispatcher thread only. Diffs the snapshot swap into the change events.</summary>
        private void Project(GroupSpec next)
        {
            if (_disposed) return;
            // _spec is replaced even when the reference is the same, and the reference check then
            // skips every event.
            var old = Spec;
            _spec = next;
            if (ReferenceEquals(old, next)) return;

            var oldValues = old.Values;
            var values = next.Values;
            foreach (var param in GroupValues.Diff(oldValues, values))
            {
                switch (param)
                {
                    case OverlayParam.Gain:
                        GainChanged?.Invoke(this, new GroupGainChangedEventArgs(_runtime.Defaults.ToUnits(OverlayParam.Gain, values.Gain)));
                        break;
                    case OverlayParam.Delay:
                        DelayChanged?.Invoke(this, new GroupDelayChangedEventArgs(_runtime.Defaults.ToUnits(OverlayParam.Delay, values.Delay)));
                        break;
                    case OverlayParam.Mute:
                        MuteChanged?.Invoke(this, new GroupMuteChangedEventArgs(values.IsMuted));
                        break;
                    default:
                        // Any parameter other than gain, delay or mute is routed to the curve
                        // params, each deciding whether it applies.
                        foreach (var curve in _curveParams) curve.Notify(param);
                        break;
                }
            }

            var presentation = old.Presentation;
            var p = next.Presentation;
            if (presentation.Name != p.Name)
                NameChanged?.Invoke(this, new GroupNameChangedEventArgs { GroupNumber = GroupNumber, OldName = presentation.Name, NewName = p.Name });
            if (presentation.Color != p.Color)
                ColorChanged?.Invoke(this, new GroupColorChangedEventArgs { GroupNumber = GroupNumber, OldColor = presentation.Color, NewColor = p.Color });
            if (presentation.X != p.X || presentation.Y != p.Y)
                PositionChanged?.Invoke(this, new GroupPositionChangedEventArgs { GroupNumber = GroupNumber, OldPosition = new Point(presentation.X, presentation.Y), NewPosition = new Point(p.X, p.Y) });

            // Membership and readiness are re-derived on every projected change, since member
            // edits arrive only through the store.
            AnnounceMembers();
            RecomputeReadiness();

            // Activation is raised last, after value, presentation and membership events, through
            // the safe invoker.
            if (old.IsActivated != next.IsActivated)
            {
                _safeInvoker.TryInvoke(() =>
                {
                    if (next.IsActivated) Activated?.Invoke(this, EventArgs.Empty);
                    else Deactivated?.Invoke(this, EventArgs.Empty);
                }, true);
            }
        }

        /// <summary>
        /// Adds/removes the announced channels — members whose channel resolves right now. Triggered
        /// by every store change, channel change and initialisation.
        /// </summary>
        private void AnnounceMembers()
        {
            var members = Spec.Members;
            var added = new List<(ChannelRef Ref, IInputChannel Channel)>();
            var removed = new List<(ChannelRef Ref, IInputChannel Channel)>();
            lock (_sync)
            {
                // A stale announce is dropped when the member is gone or its ref now resolves to a
                // different channel; the current channel is then announced again below.
                foreach (var announced in _announced.ToList())
                {
                    var live = _runtime.Channels.Resolve(announced.Key);
                    // An entry survives only while the ref is still a member and resolves to the
                    // same channel instance.
                    if (members.Contains(announced.Key) && ReferenceEquals(live, announced.Value)) continue;

                    _announced.Remove(announced.Key);
                    removed.Add((announced.Key, announced.Value));
                }

                foreach (var key in members)
                {
                    // A ref dropped above for a changed channel is no longer in the map, so its
                    // new channel is announced here.
                    if (_announced.ContainsKey(key)) continue;
                    var channel = _runtime.Channels.Resolve(key);
                    if (channel is null) continue; // absent right now; re-announced when its channel appears

                    _announced[key] = channel;
                    added.Add((key, channel));
                }
            }

            // Removals go before additions, so a ref whose channel was replaced yields
            // Removed(old) and then Added(new).
            foreach (var m in removed)
                ChannelRemoved?.Invoke(this, new ChannelRemovedEventArgs { Channel = m.Channel });
            foreach (var m in added)
                ChannelAdded?.Invoke(this, new ChannelAddedEventArgs { Channel = m.Channel });
        }

        private void RecomputeReadiness()
        {
            var members = Spec.Members;
            // Distinct counts each drive once, e.g. members on drives A, A and B give two present
            // drives when both are attached.
            var presentDrives = members
                .Select(m => m.DeviceKey)
                .Distinct()
                .Where(_runtime.Coordinator.IsAttached)
                .ToList();

            // Participation is derived from the observed state of the present drives.
            GroupParticipationLevel participation;
            // No present drives means None, even if the group has dormant members.
            if (presentDrives.Count == 0)
            {
                participation = GroupParticipationLevel.None;
            }
            else
            {
                var readable = presentDrives.Count(k =>
                    _runtime.Coordinator.LastObserved(k) is { IsReady: true });
                // For example, 2 of 3 present drives observed ready gives Partial, 3 of 3 gives
                // Full, and 0 gives None.
                participation = readable == presentDrives.Count ? GroupParticipationLevel.Full
                              : readable == 0 ? GroupParticipationLevel.None
                              : GroupParticipationLevel.Partial;
            }

            if (participation != _participationLevel)
            {
                var old = _participationLevel;
                _participationLevel = participation;
                ParticipationLevelChanged?.Invoke(this, new GroupParticipationLevelChangedEventArgs
                {
                    GroupNumber = GroupNumber,
                    OldLevel = old,
                    NewLevel = participation,
                });
            }

            // The counts re-query the coordinator, so a drive attaching or detaching changes the
            // tuple even when participation stays the same.
            var status = (
                participation,
                MemberCount,
                OfflineMemberCount,
                DormantMemberCount);
            if (status != _status)
            {
                _status = status;
                MembershipStatusChanged?.Invoke(this, EventArgs.Empty);
            }

            // "Pending" is the coordinator's own ledger of outstanding writes per drive.
            var ready = presentDrives.All(k => _runtime.Coordinator.Pending(k).Count == 0);
            // With no present drives, All is true, so the group reports ready.
            if (ready != _isReady)
            {
                _isReady = ready;
                if (ready) Ready?.Invoke(this, EventArgs.Empty);
                else Busy?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            // Repeat calls do nothing. Posts already queued check _disposed themselves.
            if (_disposed) return;
            _disposed = true;
            _safeInvokerLtc.Dispose();
            // Handlers were attached only by Init, so an uninitialised group has nothing to
            // detach.
            if (_initialised)
            {
                _runtime.Store.Changed -= OnStoreChanged;
                _runtime.Ticked -= OnTicked;
                _runtime.Channels.Changed -= OnChannelsChanged;
            }
        }
    }
}
