using System.Net;

namespace Daltetia.NetworkConfig.Explorer.Module.Model
{
	/// <summary>Where an amplifier is placed in the explorer: under the adapter it was heard on.</summary>
	internal static class NetworkPlacement
	{
		/// <summary>The adapter an observation places a device under: the one the address was heard on, or the Unknown card when no
		/// address was read or it does not belong to a local adapter.</summary>
		internal static IPAddress PlaceOn(Daltetia.IO.ObservedNetwork? observed, System.Collections.Generic.ICollection<IPAddress?> localAddresses)
			=> observed is { IsKnown: true } o && localAddresses.Contains(o.NicAddress) ? o.NicAddress! : UnknownAdapter;

		/// <summary>Where each entry's observation places it, with how the network was identified.</summary>
		internal static System.Collections.Generic.Dictionary<Daltetia.IO.IDeviceDiscoveredInfo, ObservedPlacement> PlaceEach(System.Collections.Generic.IEnumerable<Daltetia.IO.IDeviceDiscoveredInfo> entries, System.Collections.Generic.ICollection<IPAddress?> localAddresses)
		{
			// Each entry is a key, so the same entry given twice keeps its last placement.
			var result = new System.Collections.Generic.Dictionary<Daltetia.IO.IDeviceDiscoveredInfo, ObservedPlacement>();
			foreach (var entry in entries)
			{
				var observed = entry.GetObservedNetwork();
				// The source is kept even when the placement falls back to the unknown card.
				result[entry] = new ObservedPlacement(PlaceOn(observed, localAddresses), observed.Source);
			}
			return result;
		}

		/// <summary>
		/// The broadcast address is the key under which unplaced devices are grouped.
		/// </summary>
		internal static readonly IPAddress UnknownAdapter = IPAddress.Broadcast;
	}

	/// <summary>One observed placement: the card the device is heard under and what identified it.</summary>
	internal readonly struct ObservedPlacement
	{
		public ObservedPlacement(IPAddress address, Daltetia.IO.ObservedNetworkSource source) { Address = address; Source = source; }
		public IPAddress Address { get; }
		public Daltetia.IO.ObservedNetworkSource Source { get; }
	}
}
