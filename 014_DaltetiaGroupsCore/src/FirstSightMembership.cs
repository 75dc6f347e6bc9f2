using System.Collections.Generic;
using System.Collections.Immutable;

namespace Daltetia.Groups.Core;

/// <summary>Synthesises missing membership bits from observed layer values that carry an active overlay.</summary>
public static class FirstSightMembership
{
    /// <summary>
    /// Returns <paramref name="observed"/>'s <see cref="DeviceObservedState.MembershipBits"/> with a bit added
    /// for every observed layer value whose overlay is active.
    /// </summary>
    /// <remarks>
    /// A channel at or beyond <see cref="DeviceObservedState.LayeredChannelCount"/> is out of
    /// scope and never synthesised as a membership.
    /// </remarks>
    public static ImmutableDictionary<GroupId, byte> Of(DeviceObservedState observed)
    {
        // Starts from the observed bits, so synthesis only ever adds bits and never clears one the
        // device reported.
        var bits = observed.MembershipBits.ToBuilder();
        foreach (var pair in observed.LayerValues)
        {
            var key = pair.Key;
            var values = pair.Value;
            if (key.Channel >= observed.LayeredChannelCount) continue;
            // A stored value that was never observed is not evidence.
            if (!observed.WasObserved(key)) continue;
            if (!values.HasActiveOverlay) continue;
            // Example: channel 3 on G2 with existing mask 0x01 becomes 0x09.
            bits[key.Layer] = (byte) (bits.GetValueOrDefault(key.Layer) | (1 << key.Channel));
        }

        return bits.ToImmutable();
    }
}
