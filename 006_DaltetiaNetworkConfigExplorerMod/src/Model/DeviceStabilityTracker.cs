using System.Linq;

namespace Daltetia.NetworkConfig.Explorer.Module.Model
{
	/// <summary>
	/// Records, per device, when it was found (and at which address) and when it was lost, and decides whether that adds up to
	/// a device that cannot keep its place on the network: its address changing too often, or too many outages, within the window.
	/// </summary>
	internal sealed class DeviceStabilityTracker
	{
		/// <summary>
		/// Events older than this before the latest IsUnstable call are discarded and never count.
		/// </summary>
		internal static readonly System.TimeSpan DefaultWindow = System.TimeSpan.FromMinutes(5);

		/// <summary>
		/// Three recorded outages inside the window make a device unstable.
		/// </summary>
		internal const int LostLimit = 3;
		/// <summary>
		/// Two address changes inside the window make a device unstable, for example A, B, A.
		/// </summary>
		internal const int IpChangeLimit = 2;

		readonly System.Func<System.DateTime> _clock;
		readonly System.TimeSpan _window;
		readonly System.Collections.Generic.Dictionary<uint, System.Collections.Generic.List<(System.DateTime At, System.Net.IPAddress? Address)>> _found = new();
		readonly System.Collections.Generic.Dictionary<uint, System.Collections.Generic.List<System.DateTime>> _lost = new();

		internal DeviceStabilityTracker(System.Func<System.DateTime>? clock = null, System.TimeSpan? window = null)
		{
			_clock = clock ?? (() => System.DateTime.UtcNow);
			_window = window ?? DefaultWindow;
		}

		internal void Found(uint handle, System.Net.IPAddress? ip)
		{
			// The lock on _found also guards _lost, so both histories change under one lock.
			lock (_found) Events(_found, handle).Add((_clock(), ip));
		}

		internal void Lost(uint handle, System.Collections.Generic.IReadOnlyCollection<System.Net.IPAddress?>? stillHeardOn = null)
		{
			// A device still answering on another card is not counted as lost.
			if (stillHeardOn is { Count: > 0 }) return; // still reachable on another card — the network bridged, not the device
			lock (_found) Events(_lost, handle).Add(_clock());
		}

		/// <summary>True once the device has, within the window, dropped off the network or changed its usable address too often.</summary>
		internal bool IsUnstable(uint handle)
		{
			lock (_found)
			{
				var since = _clock() - _window;
				// Pruning happens only here, so histories grow until the next check. An unseen
				// handle gets an empty list. Events exactly at the window edge are kept.
				var found = Prune(_found, handle, e => e.At >= since);
				var lost = Prune(_lost, handle, at => at >= since);
				var ips = found.Select(e => e.Address).Where(ip => ip != null).ToList();
				// Each address is compared with the one before it, after nulls are dropped. A, A,
				// B, A gives 2 changes. A, null, A gives 0.
				var changes = ips.Skip(1).Where((ip, i) => !ip!.Equals(ips[i])).Count();
				return changes >= IpChangeLimit || lost.Count >= LostLimit;
			}
		}

		static System.Collections.Generic.List<T> Events<T>(System.Collections.Generic.Dictionary<uint, System.Collections.Generic.List<T>> events, uint handle)
		{
			if (!events.TryGetValue(handle, out var list)) events[handle] = list = new();
			return list;
		}

		static System.Collections.Generic.List<T> Prune<T>(System.Collections.Generic.Dictionary<uint, System.Collections.Generic.List<T>> events, uint handle, System.Predicate<T> keep)
		{
			var list = Events(events, handle);
			list.RemoveAll(e => !keep(e));
			return list;
		}
	}
}
