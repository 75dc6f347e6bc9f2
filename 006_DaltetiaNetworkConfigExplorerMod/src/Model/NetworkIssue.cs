using System.Linq;

namespace Daltetia.NetworkConfig.Explorer.Module.Model
{
	/// <summary>What must change on the network itself for a device to work properly. These are read-only facts about the
	/// wiring and configuration — nothing here writes to the device.</summary>
	internal sealed class NetworkIssue
	{
		public NetworkIssue(string summary, string details, NetworkIssueSeverity severity = NetworkIssueSeverity.Blocking)
		{
			Summary = summary;
			Details = details;
			Severity = severity;
		}

		public string Summary { get; }
		public string Details { get; }
		public NetworkIssueSeverity Severity { get; }
		public bool IsAdvisory => Severity == NetworkIssueSeverity.Advisory;
		public override string ToString() => Summary;
	}

	internal enum NetworkIssueSeverity { Blocking, Advisory }

	/// <summary>The factual findings behind the network warnings, free of the interface and of Windows. Blocking issues prevent
	/// using the device at all. Advisory ones still allow it, so they are a warning to act on rather than an error to fix.</summary>
	internal static class NetworkIssues
	{
		internal const string UnknownAdapterName = "Other / unknown adapter";
		internal const long GigabitPerSecond = 1000000000L;

		internal static NetworkIssue Unstable { get; } = new NetworkIssue(
			"Keeps losing or changing its IP address",
			"This device has dropped off the network or changed its IP address several times in the last few minutes. Check its cable and switch port, and whether a DHCP server is handing out addresses intermittently.",
			NetworkIssueSeverity.Blocking);

		/// <summary><paramref name="alsoVisibleVia"/> is every card that the same amp replies on but is not its home.</summary>
		internal static NetworkIssue Bridged(System.Collections.Generic.IReadOnlyCollection<System.Net.IPAddress?>? alsoVisibleVia, System.Net.IPAddress? connectedVia, System.Collections.Generic.IReadOnlyList<Daltetia.IO.LocalNetworkAdapter> allAdapters)
		{
			// No other cards means no bridging to report.
			if (alsoVisibleVia is not { Count: > 0 }) return null;
			var bridged = "Also visible via " + string.Join(" and ", alsoVisibleVia.Select(ip => AdapterLabel(ip, allAdapters))) + " — the networks appear to be bridged.";
			// Until a connection is chosen the text asks for one. Once chosen, it names the card
			// in use.
			var summary = connectedVia is null ? bridged + " Connect from the adapter you want, or ignore the other network." : bridged + " Connected via " + AdapterName(connectedVia, allAdapters) + ".";
			return new NetworkIssue(summary, summary + " The amp is listed under every adapter it is heard on, but it is only connected through one: the adapter it was connected from. Until one is chosen it is not connected automatically. Ignoring the other networks leaves it on one adapter.", NetworkIssueSeverity.Advisory);
		}

		/// <param name="otherDeviceIps">The addresses of the *other* devices seen on this adapter's network, to tell a mix of
		/// fixed-IP and auto-IP devices apart from a device that is simply on its own on the wrong subnet.</param>
		/// <param name="allAdapters">Every other enabled adapter on this PC, so a device on none of their subnets can say which
		/// adapters there are.</param>
		internal static NetworkIssue? ForDevice(System.Net.IPAddress deviceIp, Daltetia.IO.LocalNetworkAdapter adapter, Daltetia.IO.LocalIpv4Network? network, System.Collections.Generic.IEnumerable<System.Net.IPAddress?> otherDeviceIps, System.Collections.Generic.IReadOnlyList<Daltetia.IO.LocalNetworkAdapter> allAdapters, bool isUnstable, System.Collections.Generic.IReadOnlyCollection<System.Net.IPAddress?>? alsoVisibleVia = null, System.Net.IPAddress? connectedVia = null) => Blocking(deviceIp, adapter, network, otherDeviceIps, allAdapters, isUnstable) ?? Bridged(alsoVisibleVia, connectedVia, allAdapters);

		/// <summary>
		/// Every finding for the adapter is folded into one issue. The summary comes from the first
		/// finding, and all the details are joined.
		/// </summary>
		internal static NetworkIssue? ForAdapter(Daltetia.IO.LocalNetworkAdapter adapter, Daltetia.IO.LocalIpv4Network? network, System.Collections.Generic.IReadOnlyList<Daltetia.IO.LocalNetworkAdapter> allAdapters, System.Collections.Generic.IEnumerable<System.Net.IPAddress?> deviceIps, System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<System.Net.IPAddress?>?>? alsoHeardOn = null)
		{
			// An adapter with no IPv4 network gets no adapter-level warning, not even for a slow
			// link.
			if (network is null) return null; // No address on the network yet: nothing to say.
			var warnings = new System.Collections.Generic.List<NetworkIssue>();
			var ips = deviceIps.ToList();
			// A device on a fixed IP outside the adapter's network next to auto-IP devices disconnects the auto-IP devices.
			if (ips.Any(Daltetia.IO.LocalIpv4Network.IsLinkLocal) && ips.Any(ip => !network.Contains(ip) && !Daltetia.IO.LocalIpv4Network.IsLinkLocal(ip)))
				warnings.Add(new NetworkIssue(
					"Fixed-IP and auto-IP devices are mixed on this network",
					$"{adapter.Name} has auto-IP (169.254.x.x) devices and fixed-IP devices outside {network}. A fixed IP on a different subnet disconnects the auto-IP devices (LINSTAMP-10): set the fixed-IP devices to auto."
				));
			// One warning per other card that amps on this network are also heard on, the card with most amps first.
			foreach (var group in (alsoHeardOn ?? Enumerable.Empty<System.Collections.Generic.IEnumerable<System.Net.IPAddress?>?>()).SelectMany(others => others!.Distinct())
				.GroupBy(ip => ip).OrderByDescending(g => g.Count()))
			{
				var card = AdapterName(group.Key, allAdapters);
				var count = group.Count() == 1 ? "1 amp" : $"{group.Count()} amps";
				warnings.Add(new NetworkIssue(
					$"Bridged with {card}: {count} visible on both",
					$"{count} {(group.Count() == 1 ? "is" : "are")} heard on both {adapter.Name} and {AdapterLabel(group.Key, allAdapters)}, so the networks appear to be bridged. Each such amp is listed under both and is not connected automatically: connect it from the adapter you want, or ignore the other network."
				));
			}
			// Other adapters sharing this adapter's subnet.
			var overlapping = allAdapters.Where(other => other.Id != adapter.Id && other.Ipv4Networks.Any(n => n.SharesSubnetWith(network))).Select(other => other.Name).ToList();
			if (overlapping.Any())
			{
				var networks = string.Join(" and ", overlapping);
				warnings.Add(new NetworkIssue(
					$"{adapter.Name} and {networks} use the same address range",
					$"{adapter.Name} and {networks} are both on {NetworkAddress(network)}/{network.PrefixLength}, so Windows may send traffic for devices on {adapter.Name} out of {networks}. Give each adapter its own subnet."
				));
			}
			// Speed is in bits per second, and 0 is treated as unknown and skipped. 100000000 is
			// shown as "100 Mbps" by integer division.
			if (adapter.Speed > 0 && adapter.Speed < GigabitPerSecond)
				warnings.Add(new NetworkIssue(
					$"{adapter.Name} is connected at {adapter.Speed / 1000000} Mbps",
					$"{adapter.Name} is connected at {adapter.Speed / 1000000} Mbps, below 1 Gbps. Check the cable and switch port, or use a gigabit adapter."
				));
			// The combined issue is always Blocking, even for a speed-only finding. The first
			// summary follows the order mixed, bridged, overlap, speed.
			return warnings.Any() ? new NetworkIssue(warnings[0].Summary, string.Join("\n", warnings.Select(w => w.Details)), NetworkIssueSeverity.Blocking) : null;
		}

		/// <summary>Explains a connectivity check whose traffic Windows would send out of another adapter than the one the device
		/// was found on. A device found by discovery is reported reachable, because the connection is bound to an adapter.</summary>
		internal static DiscoveryTcpDiagnostics.ConnectivityDiagnosis Interpret(DiscoveryTcpDiagnostics.ConnectivityDiagnosis diagnosis, Daltetia.IO.ObservedNetworkSource source, string adapterName, System.Collections.Generic.IReadOnlyList<Daltetia.IO.LocalNetworkAdapter> allAdapters, string? connectedVia = null)
		{
			// Every other kind, and a null diagnosis, is returned unchanged.
			if (diagnosis?.Kind != DiscoveryTcpDiagnostics.ConnectivityDiagnosisKind.WrongEgressInterface)
				return diagnosis;
			// A discovered device is relabelled Reachable because the connection is bound to an
			// adapter, whatever Windows' route says.
			if (source == Daltetia.IO.ObservedNetworkSource.Discovery)
			{
				// The connection is bound to the adapter the device was heard on, or to the one it was connected from.
				var note = connectedVia is null || connectedVia == adapterName
					? $"Almevio binds the connection to {adapterName}, the adapter the device was heard on."
					: $"Connected via {connectedVia}: Almevio binds the connection to the adapter it was connected from, not {adapterName}.";
				return new DiscoveryTcpDiagnostics.ConnectivityDiagnosis { Kind = DiscoveryTcpDiagnostics.ConnectivityDiagnosisKind.Reachable, Summary = diagnosis.Summary, Details = $"{note} {diagnosis.Details}", EgressInterfaceIndex = diagnosis.EgressInterfaceIndex };
			}
			// Index 0 is excluded so an adapter without an index cannot match a diagnosis that has
			// none.
			var egress = allAdapters.FirstOrDefault(a => a.InterfaceIndex != 0 && a.InterfaceIndex == diagnosis.EgressInterfaceIndex);
			var via = egress?.Name ?? $"another adapter (interface {diagnosis.EgressInterfaceIndex})";
			// A new diagnosis is built so the caller's instance is not changed. Its Kind stays
			// WrongEgressInterface.
			var branched = new DiscoveryTcpDiagnostics.ConnectivityDiagnosis();
			branched.Kind = diagnosis.Kind;
			branched.Summary = $"Windows would send traffic for this device via {via}";
			branched.Details = $"The device was found on {adapterName}, but Windows would send traffic for it via {via}, so it may not connect. Give the adapters different subnets. {diagnosis.Details}";
			branched.EgressInterfaceIndex = diagnosis.EgressInterfaceIndex;
			return branched;
		}

		static string AdapterLabel(System.Net.IPAddress nicAddress, System.Collections.Generic.IReadOnlyList<Daltetia.IO.LocalNetworkAdapter> allAdapters)
		{
			var adapter = AdapterOf(nicAddress, allAdapters);
			return adapter is null ? nicAddress.ToString() : $"{adapter.Name} ({nicAddress})";
		}

		internal static string AdapterName(System.Net.IPAddress nicAddress, System.Collections.Generic.IReadOnlyList<Daltetia.IO.LocalNetworkAdapter> allAdapters) => AdapterOf(nicAddress, allAdapters)?.Name ?? nicAddress.ToString();

		/// <summary>
		/// Cards are matched by the adapter's own address, and the first adapter holding it wins.
		/// </summary>
		static Daltetia.IO.LocalNetworkAdapter? AdapterOf(System.Net.IPAddress nicAddress, System.Collections.Generic.IReadOnlyList<Daltetia.IO.LocalNetworkAdapter> allAdapters) => allAdapters.FirstOrDefault(a => a.Ipv4Networks.Any(n => n.Address.Equals(nicAddress)));

		static System.Net.IPAddress NetworkAddress(Daltetia.IO.LocalIpv4Network network)
		{
			var address = network.Address.GetAddressBytes();
			var mask = network.Mask.GetAddressBytes();
			// This is a bytewise AND of address and mask, so both must have the same length.
			return new System.Net.IPAddress(address.Select((b, i) => (byte)(b & mask[i])).ToArray());
		}

		/// <summary>
		/// The checks run in a fixed order: no network, off subnet next to auto-IP devices, off
		/// subnet, then instability. Instability is reported only when no subnet problem is found.
		/// </summary>
		static NetworkIssue? Blocking(System.Net.IPAddress deviceIp, Daltetia.IO.LocalNetworkAdapter adapter, Daltetia.IO.LocalIpv4Network? network, System.Collections.Generic.IEnumerable<System.Net.IPAddress?> otherDeviceIps, System.Collections.Generic.IReadOnlyList<Daltetia.IO.LocalNetworkAdapter> allAdapters, bool isUnstable)
		{
			if (network is null)
			{
				// Nothing is connected on this adapter. If the device is not on any other adapter either, say where it should go.
				var anywhere = allAdapters.SelectMany(a => a.Ipv4Networks).Any(n => n.Contains(deviceIp));
				if (!anywhere)
				{
					// With no adapters at all, the text reads "none".
					var available = allAdapters.Any() ? string.Join(", ", allAdapters.Select(a => $"{a.Name} ({string.Join(", ", a.Ipv4Networks)})")) : "none";
					return new NetworkIssue(
						$"Different subnet: {deviceIp} is not on any of this PC's adapters",
						$"Different subnet: {deviceIp} is not on any of this PC's adapters ({available}). It can be seen but not controlled — put the device and one of these adapters on the same subnet.",
						NetworkIssueSeverity.Blocking
					);
				}
				return isUnstable ? Unstable : null;
			}
			if (!network.Contains(deviceIp))
			{
				// This check must come before the plain different-subnet case. Here the fixed IP
				// itself breaks the auto-IP devices, so the more specific message wins.
				if (!Daltetia.IO.LocalIpv4Network.IsLinkLocal(deviceIp) && otherDeviceIps.Any(Daltetia.IO.LocalIpv4Network.IsLinkLocal))
					return new NetworkIssue("Fixed IP on a different subnet from auto-IP devices on this network",
						$"Fixed IP on a different subnet from auto-IP devices on this network — {deviceIp} is not on {adapter.Name} ({network}), and this will disconnect auto-IP devices (LINSTAMP-10). Set it to auto.",
						NetworkIssueSeverity.Blocking);
				return new NetworkIssue($"Different subnet: {deviceIp} is not on {adapter.Name} ({network})",
					$"Different subnet: {deviceIp} is not on {adapter.Name} ({network}). It can be seen but not controlled — put the device and this adapter on the same subnet.",
					NetworkIssueSeverity.Blocking);
			}
			return isUnstable ? Unstable : null;
		}
	}
}
