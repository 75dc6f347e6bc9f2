using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;

namespace Daltetia.Groups.Core;

public sealed class GroupsDocumentException : Exception
{
    public GroupsDocumentException(string message) : base(message) { }
}

/// <summary>
/// The desired group configuration: the group specs by id, a revision, and a
/// derived per-device membership index.
/// </summary>
public sealed record GroupsDocument
{
    /// <summary>A document with no stored groups.</summary>
    public static readonly GroupsDocument Empty =
        new(ImmutableSortedDictionary<GroupId, GroupSpec>.Empty, 0);

    /// <summary>
    /// Starts at revision 0 with one spec for every id in GroupId.All and an empty membership
    /// index.
    /// </summary>
    public static GroupsDocument WithAllGroups() =>
        new(GroupId.All.ToImmutableSortedDictionary(id => id, GroupSpec.Empty), 0);

    public ImmutableSortedDictionary<GroupId, GroupSpec> Groups { get; init; }
    public long Revision { get; init; } = 0;

    public GroupsDocument(
        ImmutableSortedDictionary<GroupId, GroupSpec> Groups,
        long Revision)
    {
        this.Groups = Groups;
        this.Revision = Revision;
        // The constructor always starts with an empty index. Anything that carries members must
        // set ByDevice through init, as Set and ReplaceAll do.
        ByDevice = ImmutableDictionary.Create<string, ImmutableSortedDictionary<GroupId, byte>>(StringComparer.Ordinal);
    }

    /// <summary>
    /// Derived index: device key → group → member-channel bit mask, maintained
    /// by every document operation.
    /// </summary>
    public ImmutableDictionary<string, ImmutableSortedDictionary<GroupId, byte>> ByDevice { get; init; }

    public override string ToString() =>
        $"rev {Revision}: " +
        string.Join("; ", Groups.Values.Where(g => g.IsActivated));

    /// <summary>Missing ids read as <see cref="GroupSpec.Empty"/>.</summary>
    public GroupSpec this[GroupId id] =>
        Groups.TryGetValue(id, out GroupSpec? g) ? g : GroupSpec.Empty(id);

    /// <summary>Whether <paramref name="id"/> is among the stored specs, not whether it has members.</summary>
    public bool Contains(GroupId id) => Groups.ContainsKey(id);

    /// <summary>Activated groups among the stored specs.</summary>
    public IEnumerable<GroupSpec> Activated => Groups.Values.Where(g => g.IsActivated);

    /// <summary>Device keys appearing in membership, ordinal-ascending.</summary>
    public IEnumerable<string> DeviceKeys =>
        ByDevice.Keys.OrderBy(k => k, StringComparer.Ordinal);

    /// <summary>Reverse lookup: groups a channel belongs to, ascending id.</summary>
    public IEnumerable<GroupId> GroupsOf(ChannelRef channel) =>
        ByDevice.TryGetValue(channel.DeviceKey, out ImmutableSortedDictionary<GroupId, byte>? bits)
            ? bits.Where(kv => (kv.Value & channel.Mask) != 0).Select(kv => kv.Key)
            : Enumerable.Empty<GroupId>();

    /// <summary>Per-device membership bit mask (<c>Id → mask</c>). Empty when no memberships on <paramref name="deviceKey"/>.</summary>
    public ImmutableSortedDictionary<GroupId, byte> DeviceMembership(string deviceKey) =>
        ByDevice.TryGetValue(deviceKey, out ImmutableSortedDictionary<GroupId, byte>? bits)
            ? bits : ImmutableSortedDictionary<GroupId, byte>.Empty;

    public byte MaskFor(GroupId group, string deviceKey) =>
        ByDevice.TryGetValue(deviceKey, out ImmutableSortedDictionary<GroupId, byte>? bits)
        && bits.TryGetValue(group, out byte m) ? m : (byte)0;

    /// <summary>
    /// Compares revision and specs only; ByDevice is derived from the specs. The hash uses revision
    /// and count, which equal documents share.
    /// </summary>
    public bool Equals(GroupsDocument? other) =>
        other is not null
        && Revision == other.Revision
        && Groups.Count == other.Groups.Count
        && Groups.All(kv => other.Groups.TryGetValue(kv.Key, out GroupSpec? g) && g == kv.Value);

    public override int GetHashCode() => HashCode.Combine(Revision, Groups.Count);

    public void Deconstruct(out ImmutableSortedDictionary<GroupId, GroupSpec> Groups, out long Revision)
    {
        Groups = this.Groups;
        Revision = this.Revision;
    }

    // ---------------------------------------------------------------- ops

    /// <summary>
    /// Add a member. A member arriving makes the group visible.
    /// </summary>
    public GroupsDocument AddMember(GroupId id, ChannelRef channel)
    {
        GroupSpec g = this[id];
        // Returning this unchanged lets GroupsStore.Update see a no-op and leave the revision
        // alone.
        if (g.HasMember(channel)) return this;             // idempotent
        GroupPresentation pres = g.Presentation.IsVisible
            ? g.Presentation
            : g.Presentation with { IsVisible = true };
        g = g with { Members = g.Members.Add(channel), Presentation = pres };
        // The spec and its index bit change in the same new document, so the two never diverge.
        return Set(g, IndexSetBit(id, channel, on: true));
    }

    /// <summary>
    /// Remove a member. Emptying a group pauses it (<c>IsVisible=false</c>);
    /// other presentation metadata is kept. Values reset to default on pause
    /// unless <paramref name="resetValuesWhenEmptied"/> is false.
    /// </summary>
    public GroupsDocument RemoveMember(GroupId id, ChannelRef channel, bool resetValuesWhenEmptied = true)
    {
        GroupSpec g = this[id];
        if (!g.HasMember(channel)) return this;            // idempotent
        ImmutableHashSet<ChannelRef> members = g.Members.Remove(channel);
        // Paused means no members remain; presentation other than IsVisible is kept.
        bool nowPaused = members.Count == 0;
        GroupPresentation pres = nowPaused && g.Presentation.IsVisible
            ? g.Presentation with { IsVisible = false }
            : g.Presentation;
        GroupValues vals = nowPaused && resetValuesWhenEmptied
            ? GroupValues.Default : g.Values;
        g = g with { Members = members, Values = vals, Presentation = pres };
        return Set(g, IndexSetBit(id, channel, on: false));
    }

    /// <summary>Remove a channel from every group (endpoint removed from the device).</summary>
    public GroupsDocument RemoveChannelEverywhere(ChannelRef channel)
    {
        GroupsDocument doc = this;
        // Snapshot taken first. Each removal is its own operation, so a channel in 3 groups
        // advances the revision by 3.
        foreach (GroupId id in GroupsOf(channel).ToList()) doc = doc.RemoveMember(id, channel);
        return doc;
    }

    public GroupsDocument SetValues(GroupId id, GroupValues values)
    {
        GroupSpec g = this[id];
        // Equal values return this, so no revision bump and no store commit.
        return g.Values == values ? this : Set(g with { Values = values }, ByDevice);
    }

    public GroupsDocument UpdateValues(GroupId id, Func<GroupValues, GroupValues> update) =>
        SetValues(id, update(this[id].Values));

    public GroupsDocument SetPresentation(GroupId id, GroupPresentation presentation)
    {
        // Checked before the equality test, so even an unchanged presentation with a long name
        // throws.
        if (presentation.Name.Length > 25)
            throw new GroupsDocumentException("Group name exceeds 25 characters.");
        GroupSpec g = this[id];
        return g.Presentation == presentation ? this : Set(g with { Presentation = presentation }, ByDevice);
    }

    /// <summary>Replace the whole document (initial load from the configuration store).</summary>
    public GroupsDocument ReplaceAll(IEnumerable<GroupSpec> groups)
    {
        var dict = ImmutableSortedDictionary.CreateBuilder<GroupId, GroupSpec>();
        foreach (GroupSpec g in groups)
            if (!dict.ContainsKey(g.Id)) dict.Add(g.Id, g);
        ImmutableSortedDictionary<GroupId, GroupSpec> built = dict.ToImmutable();
        // The index is rebuilt from scratch because every spec may differ from this document's.
        return new GroupsDocument(built, Revision + 1) { ByDevice = BuildIndex(built) };
    }

    /// <summary>
    /// Devices affected by the change from <paramref name="previous"/> to this
    /// document: devices whose membership index differs, devices that lost all
    /// memberships, and devices with a membership in a group whose values changed.
    /// </summary>
    public IReadOnlyCollection<string> DevicesTouchedSince(GroupsDocument previous)
    {
        var touched = new HashSet<string>(StringComparer.Ordinal);
        // Uses reference equality on per-device maps. IndexSetBit replaces only the changed
        // device's map, so other devices keep the same instance. After ReplaceAll every map is
        // new, so every device counts as touched.
        foreach (var kv in ByDevice)
            if (!previous.ByDevice.TryGetValue(kv.Key, out ImmutableSortedDictionary<GroupId, byte>? oldBits)
                || !ReferenceEquals(oldBits, kv.Value))
                touched.Add(kv.Key);
        // Devices that no longer have any membership.
        foreach (string key in previous.ByDevice.Keys)
            if (!ByDevice.ContainsKey(key)) touched.Add(key);
        // Widen by groups whose values moved: every device with a membership
        // in such a group is touched too.
        var movedGroups = new HashSet<GroupId>();
        // Walks GroupId.All, not the stored specs; a missing id reads as an empty spec on either
        // side.
        foreach (GroupId id in GroupId.All)
            if (this[id].Values != previous[id].Values) movedGroups.Add(id);
        if (movedGroups.Count > 0)
            foreach (var kv in ByDevice)
                if (!touched.Contains(kv.Key))
                    foreach (GroupId member in kv.Value.Keys)
                        if (movedGroups.Contains(member)) { touched.Add(kv.Key); break; }
        return touched;
    }

    // ---------------------------------------------------------------- internals

    private GroupsDocument Set(GroupSpec g, ImmutableDictionary<string, ImmutableSortedDictionary<GroupId, byte>> byDevice) =>
        new(Groups.SetItem(g.Id, g), Revision + 1) { ByDevice = byDevice };

    private ImmutableDictionary<string, ImmutableSortedDictionary<GroupId, byte>> IndexSetBit(
        GroupId group, ChannelRef channel, bool on)
    {
        string key = channel.DeviceKey;
        ImmutableSortedDictionary<GroupId, byte> bits =
            ByDevice.TryGetValue(key, out ImmutableSortedDictionary<GroupId, byte>? existing)
            ? existing : ImmutableSortedDictionary<GroupId, byte>.Empty;
        byte cur = bits.TryGetValue(group, out byte m) ? m : (byte)0;
        // Example: cur 0b0101 with mask 0b0010 on gives 0b0111; with mask 0b0100 off it gives
        // 0b0001.
        byte next = on ? (byte)(cur | channel.Mask) : (byte)(cur & ~channel.Mask);
        // No bit change returns the same index instance, which DevicesTouchedSince relies on.
        if (next == cur) return ByDevice;
        bits = next == 0 ? bits.Remove(group) : bits.SetItem(group, next);
        // Zero masks and empty devices are removed, so the index never holds zero entries and
        // DeviceKeys lists only devices with a member.
        return bits.IsEmpty ? ByDevice.Remove(key) : ByDevice.SetItem(key, bits);
    }

    private static ImmutableDictionary<string, ImmutableSortedDictionary<GroupId, byte>> BuildIndex(
        ImmutableSortedDictionary<GroupId, GroupSpec> specs)
    {
        var index = new Dictionary<string, Dictionary<GroupId, byte>>(StringComparer.Ordinal);
        foreach (GroupSpec spec in specs.Values)
        {
            foreach (ChannelRef m in spec.Members)
            {
                if (!index.TryGetValue(m.DeviceKey, out Dictionary<GroupId, byte>? bits))
                    index[m.DeviceKey] = bits = new Dictionary<GroupId, byte>();
                // Several channels of one device share one byte per group, so masks are OR-ed:
                // 0x01 and 0x04 give 0x05.
                bits[spec.Id] = (byte)((bits.TryGetValue(spec.Id, out byte b) ? b : (byte)0) | m.Mask);
            }
        }
        var builder = ImmutableDictionary.CreateBuilder<string, ImmutableSortedDictionary<GroupId, byte>>(StringComparer.Ordinal);
        foreach (KeyValuePair<string, Dictionary<GroupId, byte>> pair in index)
            builder.Add(pair.Key, pair.Value.ToImmutableSortedDictionary());
        return builder.ToImmutable();
    }
}

/// <summary>
/// Holds the desired <see cref="GroupsDocument"/> and replaces it atomically.
/// </summary>
public sealed class GroupsStore
{
    private GroupsDocument _document;

    public GroupsStore(GroupsDocument? initial = null) => _document = initial ?? GroupsDocument.WithAllGroups();

    public GroupsDocument Document => Volatile.Read(ref _document);

    /// <summary>Raised after every committed update, on the updating thread.</summary>
    public event EventHandler<GroupsDocument>? Changed;

    /// <summary>
    /// Atomically apply <paramref name="update"/> to the current document
    /// (CAS retry on contention). Returns the committed document. The callback
    /// may return the input document unchanged for a no-op, which leaves the
    /// revision untouched; otherwise a returned document without a bumped
    /// revision is bumped here.
    /// </summary>
    public GroupsDocument Update(Func<GroupsDocument, GroupsDocument> update)
    {
        while (true)
        {
            GroupsDocument current = Volatile.Read(ref _document);
            GroupsDocument next = update(current);
            // A callback returning the same or an equal document commits nothing, raises no event
            // and keeps the revision.
            if (ReferenceEquals(next, current) || next.Equals(current)) return current;
            // Keeps revisions strictly increasing per commit, even if the callback returned an
            // older or equal revision.
            if (next.Revision <= current.Revision) next = next with { Revision = current.Revision + 1 };
            // On a lost race the callback runs again against the newer document, so it may run
            // more than once.
            if (Interlocked.CompareExchange(ref _document, next, current) == current)
            {
                // Raised after the swap with no lock held; Store.Document may already hold a later
                // commit.
                Changed?.Invoke(this, next);
                return next;
            }
        }
    }

    /// <summary>
    /// Goes through Update, so the revision is forced above the current one.
    /// </summary>
    public GroupsDocument Replace(GroupsDocument document) => Update(_ => document);
}
