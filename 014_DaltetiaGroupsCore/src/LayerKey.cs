using System;
using System.Collections.Immutable;

namespace Daltetia.Groups.Core;

/// <summary>Key of a member channel's layer in a group, ordered by layer then channel.</summary>
public readonly record struct LayerKey(int Channel, GroupId Layer) : IComparable<LayerKey>
{
    /// <summary>
    /// Sorts by Layer first, although Channel comes first in the declaration.
    /// </summary>
    public int CompareTo(LayerKey other)
    {
        int c = Layer.CompareTo(other.Layer);
        return c != 0 ? c : Channel.CompareTo(other.Channel);
    }

    public override string ToString() => $"ch{Channel}/{Layer}";
}
