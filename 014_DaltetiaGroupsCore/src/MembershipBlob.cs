using System;
using System.Collections.Immutable;

namespace Daltetia.Groups.Core;

/// <summary>
/// Per-device membership blob of <see cref="Length"/> bytes: one
/// <see cref="GroupStride"/>-byte slot per group, starting at
/// <see cref="FirstGroupByte"/>. The first byte of a slot is the group's
/// bit mask over this device's channels.
/// </summary>
public static class MembershipBlob
{
    public const int Length = 64;
    public const int FirstGroupByte = 17;
    public const int GroupStride = 2;

    /// <summary>
    /// Group values are 1-based. Example: group 1 maps to byte 17, group 3 to byte 21.
    /// </summary>
    public static int ByteIndexOf(GroupId group) =>
        FirstGroupByte + GroupStride * (group.Value - 1);

    /// <summary>Write this device’s channel bits into a blob.</summary>
    public static byte[] Encode(ImmutableDictionary<GroupId, byte> bits, byte[]? existing = null)
    {
        // A fresh array, so the caller's existing blob is never modified.
        byte[] blob = new byte[Length];
        if (existing is not null)
        {
            if (existing.Length != Length)
                throw new ArgumentException($"Blob must be {Length} bytes.", nameof(existing));
            Array.Copy(existing, blob, Length);
        }
        foreach (GroupId id in GroupId.All)
        {
            // Only the mask byte of each slot is written; all other bytes keep
            // the values copied from the existing blob.
            blob[ByteIndexOf(id)] = bits.TryGetValue(id, out byte b) ? b : (byte)0;
        }
        return blob;
    }

    /// <summary>Read this device’s channel bits out of a blob.</summary>
    public static ImmutableDictionary<GroupId, byte> Decode(byte[] blob)
    {
        if (blob.Length != Length)
            throw new ArgumentException($"Blob must be {Length} bytes.", nameof(blob));
        var builder = ImmutableDictionary.CreateBuilder<GroupId, byte>();
        foreach (GroupId id in GroupId.All)
        {
            byte b = blob[ByteIndexOf(id)];
            // Zero masks are omitted, matching the index, which never stores a zero mask.
            if (b != 0) builder[id] = b;
        }
        return builder.ToImmutable();
    }
}
