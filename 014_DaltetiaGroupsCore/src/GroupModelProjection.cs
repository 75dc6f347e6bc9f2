using System.Collections.Generic;
using System.Linq;

namespace Daltetia.Groups.Core;

/// <summary>
/// Read-only console-facing facts about one <see cref="GroupSpec"/> at the moment of query.
/// </summary>
public sealed class GroupModelProjection
{
    /// <summary>
    /// Every property reads through this spec on each access. Values therefore reflect the spec as
    /// it is when read, not when the projection was built. Only CopyAllMembers copies: it sorts
    /// Members into a new list, so callers never hold the spec's own collection.
    /// </summary>
    private readonly GroupSpec _spec;

    /// <summary>Projects a read-only view of <paramref name="spec"/>.</summary>
    public GroupModelProjection(GroupSpec spec) => _spec = spec;

    /// <summary>The group's 1-based number.</summary>
    public int GroupNumber => _spec.Id.Value;

    /// <summary>Whether the group is currently activated (<see cref="GroupSpec.IsActivated"/>).</summary>
    public bool IsActivated => _spec.IsActivated;

    /// <summary>How many member channels the group currently has across all devices. Call <see cref="CopyAllMembers"/> for the actual member list.</summary>
    public int MemberCount => _spec.MemberCount;

    /// <summary>The group's gain (<see cref="GroupValues.Gain"/>).</summary>
    public double Gain => _spec.Values.Gain;

    /// <summary>The group's delay (<see cref="GroupValues.Delay"/>).</summary>
    public double DelayTime => _spec.Values.Delay;

    /// <summary>Whether the group is muted (<see cref="GroupValues.IsMuted"/>).</summary>
    public bool IsMuted => _spec.Values.IsMuted;

    /// <summary>The group's display name.</summary>
    public string Name => _spec.Presentation.Name;

    /// <summary>The group's color.</summary>
    public string Color => _spec.Presentation.Color;

    /// <summary>The group's (X, Y) canvas position.</summary>
    public (double X, double Y) Position => (_spec.Presentation.X, _spec.Presentation.Y);

    /// <summary>The group's drag position in the Mixer's "Gain Adjustment" row, 0 = unplaced.</summary>
    public int MixerPosition => _spec.Presentation.MixerPosition;

    /// <summary>
    /// Whether the group shows in Step 4 / Mixer at all.
    /// </summary>
    public bool IsVisible => _spec.Presentation.IsVisible;

    /// <summary>Every member channel of the group, across all devices, in sorted order — an explicit copy of <see cref="GroupSpec.Members"/>.</summary>
    /// <returns>A fresh list, safe to keep or mutate independently of this projection.</returns>
    public IReadOnlyList<ChannelRef> CopyAllMembers()
        => _spec.Members.OrderBy(m => m).ToList();

    /// <summary>
    /// The maximum name length, in characters, the Add/Rename UI enforces at input time.
    /// </summary>
    public static int MaxNameLength => 25;
}
