using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Daltetia.Data;
using Daltetia.Groups.Core;
using Daltetia.Host.Infrastructure.Providers.Groups;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Group membership of ONE DSP input channel.
    ///
    /// Mutations go straight to the shared <see cref="GroupsDocument"/> through
    /// <see cref="GroupsRuntime"/>; the observed membership follows the store's Changed
    /// notifications.
    /// </summary>
    [Export(typeof(InputChannelGroupMembership))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class InputChannelGroupMembership : IDisposable
    {
        readonly GroupsRuntime _runtime;
        IDevice _device;
        ChannelRef _ref;
        /// <summary>
        /// Set only by Bind and never cleared; Add, Remove and IsMember depend on it before they
        /// touch _ref.
        /// </summary>
        bool _bound;

        // Last document revision for which the store subscription acted; applied only when the
        // revision is NEWER, so out-of-order Changed deliveries are ignored. Guarded by _syncLock.
        long _lastRevision;

        // Guards _lastRevision, _groups and _lastDeviceEntry.
        readonly object _syncLock = new object();

        // This channel's membership = OBSERVED state, kept current by subscribing to the
        // global store (every mutation recomputes from the document).
        HashSet<int> _groups = new HashSet<int>();

        // Last observed raw (group -> mask) entry for THIS channel's device. Guarded by _syncLock.
        // A revision that hands back the same entry reference did not touch this device, so the
        // GroupsFor() rebuild is skipped.
        ImmutableSortedDictionary<GroupId, byte> _lastDeviceEntry = ImmutableSortedDictionary<GroupId, byte>.Empty;

        // The membership state the UI has been notified about — written by Bind and the posted
        // UI continuation, so the diff that raises GroupMembershipChangedEvent is computed
        // against the state it was last applied to.
        HashSet<int> _uiGroups = new HashSet<int>();

        [ImportingConstructor]
        public InputChannelGroupMembership(GroupsRuntime runtime)
        {
            _runtime = runtime ?? throw new ArgumentNullException(nameof(runtime));
        }

        /// <summary>
        /// Raised only from the posted UI continuation, one event per group: removals first, then
        /// additions, each in ascending group order.
        /// </summary>
        public event EventHandler<GroupMembershipChangedEventArgs> GroupMembershipChangedEvent;

        /// <summary>
        /// Whether mutations can be applied right now: true only while the bound device is ready.
        /// </summary>
        public bool CanAmend => _device?.IsReady == true;

        public bool IsBound => _bound;

        /// <summary>
        /// Snapshot of the group numbers this input channel is currently a member of. OBSERVED
        /// state, updated whenever the document changes.
        /// </summary>
        public IEnumerable<int> Groups
        {
            get
            {
                lock (_syncLock)
                    // Ascending group-number order — the HashSet backing has no meaningful
                    // iteration order.
                    return _groups.OrderBy(g => g).ToList();
            }
        }

        /// <summary>
        /// Is THIS channel currently a member of <paramref name="groupNumber"/> (1..12) in the
        /// global document?
        /// </summary>
        public bool IsMember(int groupNumber)
        {
            // An unbound instance or a number outside 1..12 answers false rather than throwing,
            // unlike Add and Remove.
            if (!_bound || groupNumber < 1 || groupNumber > 12)
                return false;

            // Reads the live document, not the observed _groups set, so this can differ from
            // Groups while a Changed notification is still pending.
            return _runtime.Store.Document[new GroupId(groupNumber)].HasMember(_ref);
        }

        /// <summary>
        /// Joins the channel to a group through a document update; observers pick the change up
        /// from the store.
        /// </summary>
        public void Add(int groupNumber)
        {
            RequireBound();
            var gn = new GroupId(groupNumber);
            // The update lambda captures this local copy of _ref, not the field.
            var r = _ref;
            _runtime.Store.Update(doc => doc.AddMember(gn, r));
        }

        public void Remove(int groupNumber)
        {
            RequireBound();
            var gn = new GroupId(groupNumber);
            var r = _ref;
            _runtime.Store.Update(doc => doc.RemoveMember(gn, r, true));
        }

        /// <summary>
        /// True when <paramref name="channel"/> is a DSP input channel on a concrete device for
        /// which a device key reference can be resolved — the only channels that can carry an
        /// <see cref="InputChannelGroupMembership"/>.
        /// </summary>
        internal static bool CanBind(IInputChannel channel)
        {
            // These are the same checks Bind makes, so a channel that passes here does not make
            // Bind throw.
            return channel is IInputDspModel
                && channel.Device is IDevice
                && DaltetiaDeviceKey.TryRef(channel, out _);
        }

        /// <summary>
        /// Removes the given memberships' channels from every group in ONE document update.
        /// Unbound entries are skipped. No-op when nothing to release.
        /// </summary>
        public static void RemoveFromAllGroups(IEnumerable<InputChannelGroupMembership> memberships)
        {
            // Bound entries only; all share the same runtime and store, so the first anchors the update.
            var bound = memberships.Where(m => m != null && m._bound).ToList();
            // With an empty input or only unbound entries, no store update is issued at all.
            if (bound.Count == 0)
                return;

            // Each step removes one channel from the document returned by the previous step, so
            // every removal lands in a single update.
            var refs = bound.Select(m => m._ref).ToList();
            bound[0]._runtime.Store.Update(
                doc => refs.Aggregate(doc, (d, r) => d.RemoveChannelEverywhere(r)));
        }

        /// <summary>
        /// Binds this membership to a DSP input channel and starts observing the store.
        /// </summary>
        internal void Bind(IInputChannel channel)
        {
            if (channel == null)
                throw new ArgumentNullException(nameof(channel));

            if (!(channel is IInputDspModel))
                throw new ArgumentException("Only DSP input channels can join groups.", nameof(channel));

            // TryRef writes straight into _ref; on failure the instance stays unbound.
            if (!DaltetiaDeviceKey.TryRef(channel, out _ref))
                throw new ArgumentException("Channel is not on a device or is outside the 8-bit membership mask.", nameof(channel));

            // Assigned only after both checks pass, so a failed Bind leaves _device and _bound as
            // they were.
            _device = (IDevice)channel.Device;
            _bound = true;

            // Seed this channel's observed membership from the document BEFORE subscribing,
            // so the first change diff has a correct baseline.
            var doc = _runtime.Store.Document;
            lock (_syncLock)
            {
                // Deliveries at or below this revision are dropped by OnStoreChanged.
                _lastRevision = doc.Revision;
                _lastDeviceEntry = doc.DeviceMembership(_ref.DeviceKey);
                _groups = GroupsFor(_lastDeviceEntry);
            }

            // The UI baseline starts from the same document snapshot.
            _uiAppliedRevision = doc.Revision;
            // Built again from the same snapshot instead of copying _groups, so the UI set and the
            // observed set never share one HashSet.
            _uiGroups = GroupsFor(doc.DeviceMembership(_ref.DeviceKey));

            // Observe the global document — every gesture flows through here.
            _runtime.Store.Changed += OnStoreChanged;
        }

        HashSet<int> GroupsFor(ImmutableSortedDictionary<GroupId, byte> entry)
        {
            var result = new HashSet<int>();
            foreach (var pair in entry)
            {
                // A group counts when any bit of this channel's mask is set in the device's byte.
                // For example, with mask 4, a stored 6 is a member and a stored 3 is not.
                if ((pair.Value & _ref.Mask) != 0) result.Add(pair.Key.Value);
            }
            return result;
        }

        // Last revision applied by the UI continuation; advanced by compare-and-swap so an older
        // continuation can never overwrite a newer one.
        long _uiAppliedRevision;

        void OnStoreChanged(object sender, GroupsDocument doc)
        {
            var revision = doc.Revision;
            lock (_syncLock)
            {
                if (revision <= _lastRevision)
                    return; // older delivery overtaken by a newer one already applied

                // Advanced before the entry check, so a delivery that leaves this device's entry
                // unchanged still moves the revision on.
                _lastRevision = revision;

                // Reference-equality early-out: a revision that did not touch this channel's
                // device hands back the same entry reference, so the rebuild is skipped.
                var newEntry = doc.DeviceMembership(_ref.DeviceKey);
                if (newEntry == _lastDeviceEntry)
                    return; // revision did not touch this channel's device (same raw reference)

                _lastDeviceEntry = newEntry;
                _groups = GroupsFor(newEntry);
            }

            // The UI continuation re-snapshots the document and derives the Added/Removed diff
            // against _uiGroups; the newest revision wins.
            GroupsUiMarshaller.Post(() =>
            {
                // Reads the document as it is when the continuation runs, not the doc given to
                // OnStoreChanged. Several queued posts therefore settle on the newest state.
                var current = _runtime.Store.Document;
                var uiRevision = current.Revision;
                long observed;
                // Retries when another continuation advances _uiAppliedRevision between the read
                // and the swap.
                do
                {
                    observed = Volatile.Read(ref _uiAppliedRevision);
                    if (uiRevision <= observed)
                        return; // a newer state already applied this on the UI thread
                }
                while (Interlocked.CompareExchange(ref _uiAppliedRevision, uiRevision, observed) != observed);

                // _uiGroups is written only here and in Bind, so this diff relies on posted
                // continuations not running concurrently.
                var next = GroupsFor(current.DeviceMembership(_ref.DeviceKey));
                var removed = _uiGroups.Except(next).OrderBy(g => g).ToList();
                var added = next.Except(_uiGroups).OrderBy(g => g).ToList();
                _uiGroups = next;

                foreach (var g in removed)
                    GroupMembershipChangedEvent?.Invoke(this, new GroupMembershipChangedEventArgs(g, isAdding: false));
                foreach (var g in added)
                    GroupMembershipChangedEvent?.Invoke(this, new GroupMembershipChangedEventArgs(g, isAdding: true));
            });
        }

        void RequireBound()
        {
            if (!_bound)
                throw new InvalidOperationException("Membership is not bound to a channel.");
        }

        public void Dispose()
        {
            // Stops observing only. The document is deliberately left exactly as it was.
            if (_bound)
            {
                _runtime.Store.Changed -= OnStoreChanged;
            }
        }
    }

    public sealed class GroupMembershipChangedEventArgs : EventArgs
    {
        public int GroupNumber { get; }
        public bool IsAdding { get; }

        public GroupMembershipChangedEventArgs(int groupNumber, bool isAdding)
        {
            GroupNumber = groupNumber;
            IsAdding = isAdding;
        }
    }
}
