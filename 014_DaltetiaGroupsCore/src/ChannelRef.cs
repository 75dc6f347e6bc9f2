using System;

namespace Daltetia.Groups.Core;

/// <summary>
/// One sub-channel on one physical device: the unit group membership is expressed in.
///
/// Membership follows physical sub-channels on exactly one device and must never name a raw
/// cross-device network channel number, which would silently alias.
/// </summary>
public readonly record struct ChannelRef : IComparable<ChannelRef>
{
    /// <summary>
    /// Channels a single device can carry grouping bits for. One device is at most
    /// 8 grouped sub-channels; membership is an 8-bit mask per group, so the 9th
    /// could never be represented and would collide with an existing channel.
    /// </summary>
    public const int MaxChannelsPerDevice = 8;

    public string DeviceKey { get; }

    public int Channel { get; }

    /// <summary>
    /// Rejects null, empty or whitespace keys and channels outside 0..7, so every instance maps to
    /// exactly one bit of a byte mask.
    /// </summary>
    public ChannelRef(string deviceKey, int channel)
    {
        if (string.IsNullOrWhiteSpace(deviceKey))
            throw new ArgumentException("Device key is required.", nameof(deviceKey));

        if (channel is < 0 or >= MaxChannelsPerDevice)
        {
            throw new ArgumentOutOfRangeException(
                nameof(channel), channel,
                $"Device channel must be 0..{MaxChannelsPerDevice - 1}: group membership is an 8-bit mask per group, " +
                "so a 9th grouped channel on one device cannot be represented and would silently collide.");
        }

        DeviceKey = deviceKey;
        Channel = channel;
    }

    /// <summary>The membership bit this channel occupies in a group's mask on its device.</summary>
    public byte Mask => (byte)(1 << Channel);

    public int CompareTo(ChannelRef other)
    {
        // Ordinal comparison does not depend on culture, and it sorts all channels of one device
        // together, ordered by channel number.
        int byDevice = string.CompareOrdinal(DeviceKey, other.DeviceKey);
        return byDevice != 0 ? byDevice : Channel.CompareTo(other.Channel);
    }

    public override string ToString() => $"{DeviceKey}/ch{Channel}";
}
