using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Daltetia.Groups.Core;
using Daltetia.Session;

namespace Daltetia.Host.Infrastructure.Providers.Groups;

/// <summary>
/// The mapping between the session's group slots and the domain <see cref="GroupsDocument"/>.
/// Groups outside <c>1..12</c> are excluded at the edge.
/// </summary>
internal static class GroupSessionDocumentMapper
{
  /// <summary>
  /// Reads the loaded session slots into a <b>new</b> document (one replace). The visible name
  /// is truncated to 25 characters on this edge. Members are read, or the provisional members
  /// when there are none, so an offline known member round-trips instead of vanishing on the next save.
  /// </summary>
  public static GroupsDocument ToDocument(IEnumerable<IGroupSessionInfo> session, OverlayDefaults defaults) {
    // Specs are collected first so the document is built by a single ReplaceAll on the empty
    // document.
    var specs = new List<GroupSpec>();
    // Slots outside 1..12 are skipped silently; sorting by number fixes the order the specs are
    // added in.
    foreach (var info in session.Where(i => i.Number >= 1 && i.Number <= 12).OrderBy(i => i.Number)) {
      var number  = new GroupId(info.Number);
      var members = ImmutableHashSet.CreateBuilder<ChannelRef>();
      // Provisional members are used when Members is null or empty.
      foreach (var m in (info.Members?.Count > 0 ? info.Members : info.ProvisionalMembers) ?? new List<GroupMemberSessionInfo>()) {
        // A null member, a blank device key or a channel outside 0..7 is skipped; the builder is a
        // set, so an equal reference is kept once.
        if(string.IsNullOrWhiteSpace(m?.DeviceKey) || m.Channel < 0 || m.Channel >= 8) continue;
        members.Add(new ChannelRef(m.DeviceKey, m.Channel));
      }
      // A null name falls back to the slot number, for example "Group 3"; a 30-character name
      // keeps only its first 25.
      var name = info.Name ?? $"Group {number.Value}";
      if(name.Length > 25) name = name.Substring(0, 25);
      // A null colour takes the default colour for this group number.
      var presentation = new GroupPresentation(
          Name: name,
          Color: info.Color ?? GroupPresentation.DefaultFor(number).Color,
          X: info.X,
          Y: info.Y,
          MixerPosition: info.MixerPosition,
          IsVisible: info.IsVisible || members.Count > 0); // a populated slot still draws
      specs.Add(new GroupSpec(number, members.ToImmutable(), ReadValues(info, defaults), presentation));
    }
    return GroupsDocument.Empty.ReplaceAll(specs);
  }

  /// <summary>The group's control values, converted to document units.</summary>
  public static GroupValues ReadValues(IGroupSessionInfo info, OverlayDefaults defaults) {
    // Missing strip values read as zero or false; gain is stored as read, while delay goes through
    // the defaults' conversion and mute becomes 1 or 0.
    var kv = new List<KeyValuePair<OverlayParam, double>> {
      new(OverlayParam.Gain, info.MasterGain.GetValueOrDefault()),
      new(OverlayParam.Delay, defaults.ToDocument(OverlayParam.Delay, info.MasterDelayTime.GetValueOrDefault())),
      new(OverlayParam.Mute,  info.IsMasterMuted.GetValueOrDefault() ? 1 : 0),
    };
    // Curve indexes are zero-based, so a bell with Index 0 yields "Bell1Gain", "Bell1Freq" and
    // "Bell1Width"; a null list adds nothing.
    foreach (var b in info.BellCurves ?? new List<GroupBellCurveParamsState>()) {
      Add(kv, defaults, $"Bell{b.Index + 1}Gain",  b.Gain);
      Add(kv, defaults, $"Bell{b.Index + 1}Freq",  b.Frequency);
      Add(kv, defaults, $"Bell{b.Index + 1}Width", b.Width);
    }
    foreach (var l in info.LowShelfCurves ?? new List<GroupLowShelfCurveParamsState>()) {
      Add(kv, defaults, $"LowShelf{l.Index + 1}Gain",  l.Gain);
      Add(kv, defaults, $"LowShelf{l.Index + 1}Freq",  l.Frequency);
      Add(kv, defaults, $"LowShelf{l.Index + 1}Slope", l.Slope);
    }
    var hi = info.HighShelfCurve;
    if(hi != null) {
      Add(kv, defaults, "HighShelfGain", hi.Gain);
      Add(kv, defaults, "HighShelfFreq", hi.Frequency);
    }
    return GroupValues.From(kv);
  }

  /// <summary>
  /// A name that is not an OverlayParam member is dropped silently, so an index with no matching
  /// parameter adds no value.
  /// </summary>
  private static void Add(List<KeyValuePair<OverlayParam, double>> kv, OverlayDefaults defaults, string name, double units) {
    if(System.Enum.TryParse(name, out OverlayParam p))
      kv.Add(new KeyValuePair<OverlayParam, double>(p, defaults.ToDocument(p, units)));
  }

  /// <summary>
  /// The write-back — document → session, in place. Diff-guarded so an unchanged value is
  /// never rewritten; members are written back, or kept as provisional members when they
  /// are not to be persisted.
  /// </summary>
  public static void WriteBack(GroupsDocument document, IEnumerable<IGroupSessionInfo> session, OverlayDefaults defaults,
      ISet<int> changedGroupNumbers = null, System.Func<int, bool> persistMembers = null, System.Func<string, bool> persistMember = null) {
    foreach (var info in session) {
      if(info.Number < 1 || info.Number > 12) continue;
      // A null set means every slot in range is written; otherwise only the listed group numbers
      // are.
      if(changedGroupNumbers != null && !changedGroupNumbers.Contains(info.Number)) continue;
      var spec = document[new GroupId(info.Number)];
      var values = spec.Values;

      // Each presentation field is assigned only when it differs, so an unchanged slot sees no
      // writes.
      if(info.Name != spec.Presentation.Name)         info.Name           = spec.Presentation.Name;
      if(info.Color != spec.Presentation.Color)       info.Color          = spec.Presentation.Color;
      if(info.X != spec.Presentation.X)               info.X              = spec.Presentation.X;
      if(info.Y != spec.Presentation.Y)               info.Y              = spec.Presentation.Y;
      if(info.MixerPosition != spec.Presentation.MixerPosition) info.MixerPosition = spec.Presentation.MixerPosition;
      // Visibility is taken from the spec's IsActivated, not from the presentation's IsVisible.
      if(info.IsVisible != spec.IsActivated)          info.IsVisible      = spec.IsActivated;

      // Delay is converted back to session units before the comparison; gain is compared as
      // stored.
      var delayUnits = defaults.ToUnits(OverlayParam.Delay, values.Delay);
      // All three strip values are written together through SetStripState when any one of them
      // differs.
      if(info.MasterGain != values.Gain || info.MasterDelayTime != delayUnits || info.IsMasterMuted != values.IsMuted)
        info.SetStripState(values.Gain, delayUnits, values.IsMuted);

      // Curves are only rewritten when an EQ value differs.
      var current = ReadValues(info, defaults);
      // When any differing parameter is an EQ one, the full curve set is rebuilt: bells 0..5, one
      // high shelf and low shelves 0..1, with each value converted back through Units.
      if(GroupValues.Diff(current, values).Any(OverlayParams.IsEq)) {
        info.SetCurves(
            bells:   System.Linq.Enumerable.Range(0, 6).Select(i => new GroupBellCurveParamsState {
                       Index = i, Gain = Units(values, defaults, $"Bell{i + 1}Gain"),
                       Frequency = Units(values, defaults, $"Bell{i + 1}Freq"), Width = Units(values, defaults, $"Bell{i + 1}Width") }).ToList(),
            high:    new GroupHighShelfFirCurveParamsState {
                       Index = 0, Gain = Units(values, defaults, "HighShelfGain"), Frequency = Units(values, defaults, "HighShelfFreq") },
            lows:    System.Linq.Enumerable.Range(0, 2).Select(i => new GroupLowShelfCurveParamsState {
                       Index = i, Gain = Units(values, defaults, $"LowShelf{i + 1}Gain"),
                       Frequency = Units(values, defaults, $"LowShelf{i + 1}Freq"), Slope = Units(values, defaults, $"LowShelf{i + 1}Slope") }).ToList());
      }

      // Members are sorted so the ordered comparisons below are stable; a null persistMember keeps
      // every device key.
      var members = spec.Members.OrderBy(m => m)
          .Where(m => persistMember is null || persistMember(m.DeviceKey))
          .Select(m => new GroupMemberSessionInfo { DeviceKey = m.DeviceKey, Channel = m.Channel }).ToList();
      // A null persistMembers counts as true, so members go to the persisted list by default.
      if(persistMembers?.Invoke(info.Number) ?? true) {
        var currentMembers = info.Members;
        // Equal only when the counts match and each pair matches by position on device key and
        // channel.
        var same = currentMembers != null && currentMembers.Count == members.Count
            && currentMembers.Zip(members, (a, b) => a.DeviceKey == b.DeviceKey && a.Channel == b.Channel).All(x => x);
        if(!same) info.SetMembers(members);
        // Once the members are persisted, any provisional list is cleared.
        if(info.ProvisionalMembers != null) info.ProvisionalMembers = null;
      } else if(!SameMembers(info.ProvisionalMembers, members)) {
        info.ProvisionalMembers = members.Count == 0 ? null : members;
      }
    }
  }

  // Compares in order.
  private static bool SameMembers(List<GroupMemberSessionInfo> a, List<GroupMemberSessionInfo> b) {
    // A null list counts as empty, so null and an empty list compare equal.
    var ac = a?.Count ?? 0; var bc = b?.Count ?? 0; if(ac != bc) return false;
    for (var i = 0; i < ac; i++) if(a![i].DeviceKey != b![i].DeviceKey || a[i].Channel != b[i].Channel) return false;
    return true;
  }

  /// <summary>
  /// A name that does not parse yields 0 instead of a converted value.
  /// </summary>
  private static double Units(GroupValues v, OverlayDefaults defaults, string name) =>
      System.Enum.TryParse(name, out OverlayParam p) ? defaults.ToUnits(p, v[p]) : 0d;
}
