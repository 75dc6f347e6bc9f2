using System;
using System.Collections.Immutable;

namespace Daltetia.Groups.Core;

/// <summary>The engine's learned model of one device: its readiness, membership bits and observed layer values.</summary>
/// <remarks>
/// No data on a layer means "unknown", distinct from "observed as 0" — see <see cref="WasObserved"/>.
/// </remarks>
public sealed record DeviceObservedState(
    string DeviceKey,
    bool IsReady,
    int LayeredChannelCount,
    ImmutableDictionary<GroupId, byte> MembershipBits,
    ImmutableDictionary<LayerKey, GroupValues> LayerValues,
    ImmutableHashSet<LayerKey> ObservedLayers)
{
    /// <summary>How this state was learned — <see cref="ObservationSource.Wire"/> by default.</summary>
    public ObservationSource Source { get; init; } = ObservationSource.Wire;

    /// <summary>A device the engine knows nothing about yet — not ready, no observed bits, no observed values.</summary>
    public static DeviceObservedState Offline(string deviceKey, int layeredChannelCount = 8)
        => new(deviceKey, IsReady: false, layeredChannelCount,
               ImmutableDictionary<GroupId, byte>.Empty,
               ImmutableDictionary<LayerKey, GroupValues>.Empty,
               ImmutableHashSet<LayerKey>.Empty);

    /// <summary>The observed membership mask of <paramref name="group"/> (0 when the group has no bits).</summary>
    public byte MaskOf(GroupId group) => MembershipBits.TryGetValue(group, out var mask) ? mask : (byte)0;

    /// <summary>Whether <paramref name="group"/>'s observed membership marks <paramref name="channel"/> in.</summary>
    public bool HasBit(int channel, GroupId group) => (MaskOf(group) & (1 << channel)) != 0;

    /// <summary>The observed overlay values at <paramref name="key"/>; <see cref="GroupValues.Default"/> when never observed there.</summary>
    public GroupValues ValuesAt(LayerKey key) => LayerValues.TryGetValue(key, out var values) ? values : GroupValues.Default;

    /// <summary>Whether any evidence has ever been observed at <paramref name="key"/>.</summary>
    public bool WasObserved(LayerKey key) => ObservedLayers.Contains(key);
}
