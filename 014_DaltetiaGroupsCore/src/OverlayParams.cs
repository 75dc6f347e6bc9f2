using System;
using System.Collections.Generic;

namespace Daltetia.Groups.Core;

/// <summary>
/// The shared overlay/device parameter-name universe.
/// </summary>
public enum OverlayParam
{
    /// <summary>
    /// Gain, Delay and Mute must stay declared before Bell1Gain, because IsEq compares by
    /// declaration order.
    /// </summary>
    Gain,
    Delay,
    Mute,
    Bell1Gain, Bell1Freq, Bell1Width,
    Bell2Gain, Bell2Freq, Bell2Width,
    Bell3Gain, Bell3Freq, Bell3Width,
    Bell4Gain, Bell4Freq, Bell4Width,
    Bell5Gain, Bell5Freq, Bell5Width,
    Bell6Gain, Bell6Freq, Bell6Width,
    LowShelf1Gain, LowShelf1Freq, LowShelf1Slope,
    LowShelf2Gain, LowShelf2Freq, LowShelf2Slope,
    HighShelfGain, HighShelfFreq,
}

public static class OverlayParams
{
    /// <summary>True for frequency, width and slope parameters.</summary>
    public static bool IsFlushExempt(this OverlayParam p)
    {
        // The classification goes by member name, so renaming a member changes its flush-exempt
        // status.
        string n = p.ToString();
        return n.EndsWith("Freq", StringComparison.Ordinal)
            || n.EndsWith("Width", StringComparison.Ordinal)
            || n.EndsWith("Slope", StringComparison.Ordinal);
    }

    /// <summary>True for every parameter that is not
    /// <see cref="IsFlushExempt"/>.</summary>
    public static bool CountsAsActiveOverlay(this OverlayParam p)
        => !IsFlushExempt(p);

    /// <summary>True for plain gain and every band gain.</summary>
    public static bool IsGainLike(this OverlayParam p)
        => p == OverlayParam.Gain || p.ToString().EndsWith("Gain", StringComparison.Ordinal);

    /// <summary>
    /// Every member declared from Bell1Gain onward counts as EQ, so a new non-EQ parameter must be
    /// declared earlier.
    /// </summary>
    public static bool IsEq(this OverlayParam p) => p >= OverlayParam.Bell1Gain;

    /// <summary>"Bell3" / "LowShelf1" / "HighShelf" for EQ params, else null.</summary>
    public static string? Band(this OverlayParam p)
    {
        if (!p.IsEq()) return null;
        string n = p.ToString();
        // "Gain" and "Freq" are 4 characters and "Width" and "Slope" are 5. For example,
        // "Bell3Width" minus 5 gives "Bell3".
        int cut = n.EndsWith("Gain", StringComparison.Ordinal) ? 4
                : n.EndsWith("Freq", StringComparison.Ordinal) ? 4
                : 5; // Width, Slope
        return n.Substring(0, n.Length - cut);
    }

    /// <summary>Every value.</summary>
    public static readonly System.Collections.Immutable.ImmutableArray<OverlayParam> All =
        System.Collections.Immutable.ImmutableArray.CreateRange(
            (OverlayParam[])Enum.GetValues(typeof(OverlayParam)));

    /// <summary>
    /// This is lazy, so the predicate runs again on every enumeration.
    /// </summary>
    public static IEnumerable<OverlayParam> Where(Func<OverlayParam, bool> predicate)
    {
        foreach (OverlayParam p in All)
            if (predicate(p)) yield return p;
    }
}
