#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Daltetia.Groups.Core;

/// <summary>
/// Idempotent reconcile: compares the groups document for this device
/// against the observed state and emits only the missing/extra intents.
/// Calling it twice in a row with no device change yields an empty plan
/// (the steady state).
/// </summary>
public static class Reconciler
{
    /// <summary>
    /// Membership: one intent per mismatched channel bit, only when the
    /// observation is ready. Overlays: observed layers get only the
    /// differing params, unobserved layers get every non-default value.
    /// Observed layers the device no longer belongs to are flushed when
    /// they still hold values.
    /// </summary>
    public static IReadOnlyList<DeviceIntent> Reconcile(
        GroupsDocument desired, DeviceObservedState observed,
        Func<GroupValues, GroupValues>? canonical = null)
    {
        var intents = new List<DeviceIntent>();
        // Identity by default; callers inject their own canonicalization.
        canonical ??= v => v;
        string key = observed.DeviceKey;
        int channels = observed.LayeredChannelCount;

        // 1) Membership: desired wins on every mismatched bit.
        if (observed.IsReady)
        {
            foreach (GroupId g in GroupId.All)
            {
                byte want = desired.MaskFor(g, key);
                byte have = observed.MaskOf(g);
                // XOR leaves exactly the differing bits. For example, want 0b0101 and have 0b0011
                // give 0b0110, so channel 1 is set to true and channel 2 to false.
                byte mism = (byte)(want ^ have);
                if (mism == 0) continue;
                // Mask bits at or above the channel count are ignored, so no intent names a
                // channel the device lacks. A byte mask reaches channels 0 to 7 at most.
                for (int c = 0; c < channels; c++)
                    if ((mism & (1 << c)) != 0)
                        intents.Add(new DeviceIntent.SetMembershipBit(c, g, (want & (1 << c)) != 0));
            }
        }

        // 2) Overlays for every layer this device is a desired member of.
        var planned = new HashSet<LayerKey>();
        // Unlike step 1, this runs even when the observation is not ready. Those layers then count
        // as unobserved unless WasObserved says otherwise.
        foreach (KeyValuePair<GroupId, byte> entry in desired.DeviceMembership(key))
        {
            GroupId g = entry.Key;
            byte mask = entry.Value;
            // Only the intended side is canonicalized. Observed values are compared as read.
            GroupValues intended = canonical(desired[g].Values);
            for (int c = 0; c < channels; c++)
            {
                if ((mask & (1 << c)) == 0) continue;
                var lk = new LayerKey(c, g);
                // This is recorded before the observed check, so step 3 never flushes a desired
                // layer, even one that already matches.
                planned.Add(lk);
                if (observed.WasObserved(lk))
                {
                    // Observed: write only the params that differ.
                    GroupValues seen = observed.ValuesAt(lk);
                    foreach (OverlayParam p in GroupValues.Diff(intended, seen))
                        intents.Add(new DeviceIntent.WriteOverlay(c, g, p, intended[p]));
                }
                else
                {
                    // Not observed: write every non-default value.
                    foreach (var kv in intended.NonDefault)
                        intents.Add(new DeviceIntent.WriteOverlay(c, g, kv.Key, kv.Value));
                }
            }
        }

        // 3) Residual cleanup flushes ONLY layered (channel,layer) overlays
        // that were actually observed, are not part of the current membership
        // on this device, and still hold non-default values.
        foreach (LayerKey lk in observed.ObservedLayers.OrderBy(k => k))
        {
            // Channels beyond the count are left alone, as are layers this device should still
            // hold.
            if (lk.Channel >= channels || planned.Contains(lk)) continue;
            if (!observed.ValuesAt(lk).IsDefaultValues)
                intents.Add(new DeviceIntent.FlushLayer(lk.Channel, lk.Layer));
        }

        // An empty plan is the steady state, returned as a shared empty array rather than the
        // list.
        return intents.Count == 0 ? Array.Empty<DeviceIntent>() : intents;
    }

    /// <summary>
    /// The document's desired membership masks for this device, keyed by group.
    /// </summary>
    public static ImmutableDictionary<GroupId, byte> DesiredMembership(GroupsDocument desired, string deviceKey)
    {
        var b = ImmutableDictionary.CreateBuilder<GroupId, byte>();
        // Indexer assignment, not Add, so a repeated group keeps its last mask instead of
        // throwing.
        foreach (KeyValuePair<GroupId, byte> entry in desired.DeviceMembership(deviceKey)) b[entry.Key] = entry.Value;
        return b.ToImmutable();
    }
}
