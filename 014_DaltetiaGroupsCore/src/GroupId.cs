using System;

namespace Daltetia.Groups.Core;

/// <summary>The stable identifier the group-engine uses to mean one named group — the ui-server wire <c>layer</c> number 1..12.</summary>
public readonly record struct GroupId : IComparable<GroupId>
{
    /// <summary>The lowest group number (1:1 with its wire layer).</summary>
    public const int Min = 1;

    /// <summary>The highest group number.</summary>
    public const int Max = 12;

    /// <summary>The wire layer number (1..12).</summary>
    public int Value { get; }

    /// <summary>Constructs a <see cref="GroupId"/> after validating the wire range.</summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is outside 1..12.</exception>
    public GroupId(int value)
    {
        // Only this constructor checks the range. default(GroupId) skips it and carries Value 0.
        if (value < Min || value > Max)
            throw new ArgumentOutOfRangeException(nameof(value), value,
                $"Group / layer number must be {Min}..{Max}; layer 0 is the base layer and layers 13..15 are "
                + "representable on the wire but not stored by the device (NUM_LAYERS is 13).");
        Value = value;
    }

    /// <summary>
    /// Every valid group, in ascending order.
    /// </summary>
    public static readonly GroupId[] All = CreateAll();

    private static GroupId[] CreateAll()
    {
        // Max slots, because Min is 1: index i holds group i + 1, so All[0] is G1 and All[11] is
        // G12, in ascending order.
        var all = new GroupId[Max];
        for (var i = 0; i < all.Length; i++) all[i] = new(Min + i);
        return all;
    }

    /// <inheritdoc />
    public int CompareTo(GroupId other) => Value.CompareTo(other.Value);

    /// <inheritdoc />
    public override string ToString() => $"G{Value}";
}
