/*
 * Record for one group: its id, member channel set, overlay values and presentation. Equality
 * compares members as a set, so insertion order never matters. Per-device band masks are folded
 * from the members.
 */
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Daltetia.Groups.Core;

/// <summary>空グループ 1 個の仕様。リモート保持の唯一の形。真理はここに置き、装置状態や描画からは導出する。§2.5.2、§5.1</summary>
public sealed record GroupSpec(GroupId Id, ImmutableHashSet<ChannelRef> Members, GroupValues Values, GroupPresentation Presentation)
{
    public static GroupSpec Empty(GroupId id) => new(id, ImmutableHashSet<ChannelRef>.Empty, GroupValues.Default, GroupPresentation.DefaultFor(id));

    /// <summary>装置へ伝えるべき状態を持つか。メンバーがいるか、ミキサーに表示されグループとして扱われるべきか。
    /// グループとして扱われるべき状態をピン留めする根拠になる。定義: 念話設計_グループ概念ドメイン_20260709 §4.5</summary>
    public bool IsActivated => Members.Count > 0 || Presentation.IsVisible;

    public int MemberCount => Members.Count;

    /// <summary>この装置に属するチャンネルのバンド・ビットマスク。Bands の検証付き構築に渡す。§3.2.8</summary>
    public byte MaskFor(string deviceKey)
    {
        byte mask = 0;
        foreach (var member in Members)
        {
            // Members on other devices are skipped, and with no match the mask stays 0; for
            // example, masks 0b01 and 0b10 on the device give 0b11.
            if (member.DeviceKey == deviceKey) mask |= member.Mask;
        }
        return mask;
    }

    public bool HasMember(ChannelRef channel) => Members.Contains(channel);

    /// <summary>メンバーは集合として比較する。</summary>
    public bool Equals(GroupSpec? other) =>
        other is not null
        && Id == other.Id
        && Members.SetEquals(other.Members)
        && Values == other.Values
        && Presentation == other.Presentation;

    /// <summary>
    /// Only the member count is hashed, so set-equal member collections, which Equals treats as
    /// equal, hash alike.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Id, Members.Count, Values, Presentation);

    /// <summary>
    /// Members are sorted so the text does not depend on set enumeration order.
    /// </summary>
    public override string ToString() => $"{Id} [{string.Join(",", Members.OrderBy(m => m))}] {Values} act={IsActivated}";
}
