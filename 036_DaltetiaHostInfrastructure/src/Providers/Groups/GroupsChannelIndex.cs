using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Daltetia.Data;
using Daltetia.Groups.Core;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers.Groups;

/// <summary>
/// The input channels of <b>open</b> devices, indexed by the portable <see cref="ChannelRef"/>,
/// so a group member resolves from its key alone. Maintained from device add/remove calls.
/// </summary>
internal sealed class GroupsChannelIndex
{
  private readonly ConcurrentDictionary<ChannelRef, IInputChannel> _channels = new();
  private readonly ConcurrentDictionary<IDevice, List<ChannelRef>> _byDevice = new();

  public event EventHandler Changed;

  /// <summary>The open device's channel for <paramref name="reference"/>, or <c>null</c>.</summary>
  public IInputChannel Resolve(ChannelRef reference) => _channels.TryGetValue(reference, out var ch) ? ch : null;

  /// <summary>The portable reference of an open device's channel.</summary>
  public bool TryRef(IInputChannel channel, out ChannelRef reference) => DaltetiaDeviceKey.TryRef(channel, out reference);

  public void Add(IDevice device) {
    var refs = new List<ChannelRef>();
    // Only channels that are both IInputDspModel and IInputChannel are indexed; a missing layout
    // indexes nothing.
    foreach (var ch in device.Layout?.InputChannels?.OfType<IInputDspModel>().OfType<IInputChannel>() ?? Enumerable.Empty<IInputChannel>()) {
      if(!DaltetiaDeviceKey.TryRef(ch, out var key)) continue; // no layout identity → not portable, not indexed
      // Assignment overwrites, so a key already held by another device's channel now resolves to
      // this one.
      _channels[key] = ch;
      refs.Add(key);
    }
    _byDevice[device] = refs;
    Changed?.Invoke(this, EventArgs.Empty);
  }

  public void Remove(IDevice device) {
    // An unknown device returns without raising Changed.
    if(!_byDevice.TryRemove(device, out var refs)) return;
    foreach (var key in refs) {
      // Only drop the entry if it still maps to this device's channel (a re-key may have raced).
      if(_channels.TryGetValue(key, out var ch) && ReferenceEquals(ch.Device, device)) _channels.TryRemove(key, out _);
    }
    // Raised even when no entry was dropped.
    Changed?.Invoke(this, EventArgs.Empty);
  }
}
