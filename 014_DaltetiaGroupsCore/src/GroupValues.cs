/*
 * Immutable map of overlay parameters to values, kept in sorted key order. A value within 1e-6 of
 * zero is never stored, so an unset parameter and an explicit zero are the same state, and readers
 * see 0 for absent keys. When no entries remain, the builders hand back the shared Default
 * instance. Equality and Diff use the same tolerance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

namespace Daltetia.Groups.Core;

/// <summary>
/// 音量・遅延・ミュートの外付けオーバーレイ値。装置から読んだ値と必ず分けて保持する。
/// 既定値は保持せず、不在値は明示的な値に正規化する。
/// </summary>
public sealed class GroupValues : IEquatable<GroupValues>
{
    /// <summary>値が持つ既定値は保持しない。Add → Remove で Default と等値になることが安定性の根拠。§2.5.2</summary>
    private readonly ImmutableSortedDictionary<OverlayParam, double> _values;

    private GroupValues(ImmutableSortedDictionary<OverlayParam, double> values) => _values = values;

    public static readonly GroupValues Default = new(ImmutableSortedDictionary<OverlayParam, double>.Empty);

    public static GroupValues From(IEnumerable<KeyValuePair<OverlayParam, double>> values)
    {
        var builder = ImmutableSortedDictionary.CreateBuilder<OverlayParam, double>();
        foreach (var kv in values)
        {
            // A later zero for a key removes an earlier entry, so input order matters: Gain=3 then
            // Gain=0 leaves Gain unset.
            if (IsDefault(kv.Value)) builder.Remove(kv.Key);
            else builder[kv.Key] = kv.Value;
        }
        return builder.Count == 0 ? Default : new GroupValues(builder.ToImmutable());
    }

    /// <summary>パラメータ値。未設定なら 0。</summary>
    public double this[OverlayParam p] => _values.TryGetValue(p, out var v) ? v : 0;

    public double Gain => this[OverlayParam.Gain];
    public double Delay => this[OverlayParam.Delay];

    /// <summary>
    /// Any stored value not near 0 counts as muted, and WithMute stores 1.
    /// </summary>
    public bool IsMuted => this[OverlayParam.Mute] != 0;

    public IEnumerable<KeyValuePair<OverlayParam, double>> NonDefault => _values;

    public bool IsDefaultValues => _values.Count == 0;

    public bool HasActiveOverlay => _values.Keys.Any(static p => OverlayParams.CountsAsActiveOverlay(p));

    /// <summary>既定値と等しい値は保持しない。未設定と明示的な既定値を区別しないための正規形。</summary>
    public GroupValues With(OverlayParam p, double value)
    {
        // A default value removes the key; if the key was already absent, the same instance comes
        // back unchanged.
        if (IsDefault(value)) return _values.ContainsKey(p) ? Wrap(_values.Remove(p)) : this;
        return Wrap(_values.SetItem(p, value));
    }

    public GroupValues WithGain(double dB) => With(OverlayParam.Gain, dB);
    public GroupValues WithDelay(double ms) => With(OverlayParam.Delay, ms);
    public GroupValues WithMute(bool muted) => With(OverlayParam.Mute, muted ? 1D : 0D);

    public static IEnumerable<OverlayParam> Diff(GroupValues a, GroupValues b)
    {
        // Walks the union of both key sets in sorted order, and an absent key reads as 0; for
        // example, a={Gain=2} and b={} yield Gain.
        foreach (var p in a._values.Keys.Union(b._values.Keys).OrderBy(static k => k))
        {
            if (!AreEqual(a[p], b[p])) yield return p;
        }
    }

    private static GroupValues Wrap(ImmutableSortedDictionary<OverlayParam, double> v) => v.Count == 0 ? Default : new GroupValues(v);

    private static bool IsDefault(double v) => AreEqual(v, 0);

    /// <summary>近似比較。イプシロンは 1e-6。</summary>
    public static bool AreEqual(double a, double b) => Math.Abs(a - b) < 1e-6;

    public bool Equals(GroupValues? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        // Comparing counts first is sound because zeros are never stored, so equal values imply
        // equal key sets.
        if (_values.Count != other._values.Count) return false;
        foreach (var (key, value) in _values)
        {
            if (!other._values.TryGetValue(key, out var ov) || !AreEqual(ov, value)) return false;
        }
        return true;
    }

    public override bool Equals(object? obj) => Equals(obj as GroupValues);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        // Only keys are hashed, since values within 1e-6 of each other may differ in bits yet must
        // hash alike.
        foreach (var key in _values.Keys) hash.Add(key);
        return hash.ToHashCode();
    }

    public static bool operator ==(GroupValues? a, GroupValues? b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(GroupValues? a, GroupValues? b) => !(a == b);

    public override string ToString()
    {
        if (_values.Count == 0) return "{default}";
        var sb = new StringBuilder("{");
        foreach (var kv in _values) sb.Append(kv.Key).Append('=').Append(kv.Value).Append(' ');
        // Drops the trailing space, and at least one entry exists here.
        sb.Length--;
        return sb.Append('}').ToString();
    }
}
