using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Daltetia.Data;
using Daltetia.Groups.Core;

namespace Daltetia.Host.Infrastructure.Providers.Groups
{
  /// <summary>
  /// Maps an <see cref="OverlayParam"/> to its <see cref="LayerGroupPartition"/> entity and provides the <b>banked</b> read / write used on
  /// replication: <see cref="ReadUnits"/> returns the entity's current value as the units value the group compares on, and
  /// <see cref="WriteUnits"/> writes a units value back to the entity (mute as on/off). Reading/writing the doc entities directly
  /// (not the tune tree) keeps the layer baseline independent from this group.
  /// </summary>
  internal static class OverlayParamMap
  {
    /// <summary>Every (param, entity) the partition actually carries (bells/low-shelves may be null/shorter for a given device).</summary>
    public static IEnumerable<(OverlayParam Param, EntityBase Entity)> All(LayerGroupPartition partition)
    {
      // Yields in OverlayParams.All order and skips params the partition lacks, so callers never
      // receive a null entity.
      foreach (OverlayParam param in OverlayParams.All)
      {
        EntityBase entity = Entity(partition, param);
        if (entity != null) yield return (param, entity);
      }
    }

    /// <summary>The partition entity that stores <paramref name="param"/>, or <c>null</c> when the partition doesn't carry it.</summary>
    public static EntityBase Entity(LayerGroupPartition partition, OverlayParam param)
    {
      switch (param)
      {
        case OverlayParam.Gain: return partition.Gain;
        case OverlayParam.Delay: return partition.DelayTime;
        case OverlayParam.Mute: return partition.Mute;
        case OverlayParam.HighShelfGain: return partition.HighShelf?.Gain;
        case OverlayParam.HighShelfFreq: return partition.HighShelf?.Frequency;
      }

      (string kind, int index, string suffix) = Decompose(param);
      if (kind == "Bell")
      {
        // Bands are matched on their Index property, compared with the 0-based index from
        // Decompose, not on their list position.
        BellPartition bell = partition.Bells?.FirstOrDefault(b => b.Index == index);
        if (bell == null) return null;
        // Any suffix other than Gain or Freq selects Width.
        return suffix == "Gain" ? (EntityBase)bell.Gain : suffix == "Freq" ? bell.Frequency : bell.Width;
      }

      if (kind == "LowShelf")
      {
        LowShelfPartition shelf = partition.LowShelfs?.FirstOrDefault(l => l.Index == index);
        if (shelf == null) return null;
        // Any suffix other than Gain or Freq selects Slope.
        return suffix == "Gain" ? (EntityBase)shelf.Gain : suffix == "Freq" ? shelf.Frequency : shelf.Slope;
      }

      // Params outside the families above have no entity here, which All treats as not carried.
      return null;
    }

    /// <summary>Splits a banked param name into its device family ("Bell"/"LowShelf"/"HighShelf"), 0-based band index and suffix.</summary>
    public static (string Kind, int Index, string Suffix) Decompose(OverlayParam param)
    {
      // Works on the enum member name, so renaming a member changes how it decomposes and which
      // entity it maps to.
      string text = param.ToString();
      // None of these family names is a prefix of another, so the order of checks does not matter.
      foreach (string kind in new[] { "Bell", "LowShelf", "HighShelf" })
      {
        if (!text.StartsWith(kind, StringComparison.Ordinal)) continue;
        string rest = text.Substring(kind.Length);
        string digits = new string(rest.TakeWhile(char.IsDigit).ToArray());
        // Names carry 1-based band numbers: Bell3Width gives (Bell, 2, Width). With no digits the
        // index is 0, so HighShelfGain gives (HighShelf, 0, Gain).
        return (kind, digits.Length == 0 ? 0 : int.Parse(digits, CultureInfo.InvariantCulture) - 1, rest.Substring(digits.Length));
      }

      // Non-banked params give an empty kind and index -1, which match no family.
      return (string.Empty, -1, string.Empty);
    }

    /// <summary>The current <b>units</b> value of a group-member doc entity (mute reads as 1/0).</summary>
    public static double ReadUnits(EntityBase entity)
    {
      switch (entity)
      {
        case InputGain v:
          return v.Value;
        case InputDelayTime v:
          return v.Value;
        case InputMute v:
          return v.Value ? 1 : 0;
        case BellGainInput v:
          return v.Value;
        case BellFrequencyInput v:
          return v.Value;
        case BellWidthInput v:
          return v.Value;
        case EqLowShelfGainInput v:
          return v.Value;
        case EqLowShelfFrequencyInput v:
          return v.Value;
        case EqLowShelfSlopeInput v:
          return v.Value;
        case EqHighShelfFirGainInput v:
          return v.Value;
        case EqHighShelfFirFrequencyInput v:
          return v.Value;
      }

      // A null entity matches no type pattern and also ends up here.
      throw new NotSupportedException(((entity?.GetType().Name) ?? "null") + " is not a layered group parameter.");
    }

    /// <summary>Writes a <b>units</b> value to a group-member doc entity (mute: non-zero → on).</summary>
    public static void WriteUnits(EntityBase entity, double units)
    {
      switch (entity)
      {
        case InputGain v:
          v.Value = units;
          break;
        case InputDelayTime v:
          v.Value = units;
          break;
        case InputMute v:
          // Any non-zero value, including a negative value or NaN, switches mute on. ReadUnits
          // gives back only 1 or 0.
          v.Value = units != 0;
          break;
        case BellGainInput v:
          v.Value = units;
          break;
        case BellFrequencyInput v:
          v.Value = units;
          break;
        case BellWidthInput v:
          v.Value = units;
          break;
        case EqLowShelfGainInput v:
          v.Value = units;
          break;
        case EqLowShelfFrequencyInput v:
          v.Value = units;
          break;
        case EqLowShelfSlopeInput v:
          v.Value = units;
          break;
        case EqHighShelfFirGainInput v:
          v.Value = units;
          break;
        case EqHighShelfFirFrequencyInput v:
          v.Value = units;
          break;
        default:
          throw new NotSupportedException(((entity?.GetType().Name) ?? "null") + " is not a layered group parameter.");
      }
    }
  }
}
