using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Daltetia.Branding;
using Daltetia.IO;
using Daltetia.NetworkConfig.Explorer.Module.Model;
using Xunit;
using Kind = Daltetia.NetworkConfig.Explorer.Module.Model.DiscoveryTcpDiagnostics.ConnectivityDiagnosisKind;

namespace Daltetia.Tests
{
    /// <summary>J7 (006): the network warnings shown against adapters and devices, where a device is placed, and the reachability check (loopback only).</summary>
    public class NetworkIssuesTests
    {
        static readonly IPAddress LanIp = IPAddress.Parse("192.168.1.10");
        static readonly IPAddress WifiIp = IPAddress.Parse("10.1.1.2");
        static readonly LocalIpv4Network LanNet = new LocalIpv4Network(LanIp, IPAddress.Parse("255.255.255.0"));

        /// <summary>
        /// Speed is in bits per second: 100000000L below is reported as "100 Mbps".
        /// </summary>
        static LocalNetworkAdapter Adapter(string id, string name, int index, long speed, params LocalIpv4Network[] networks) =>
            new LocalNetworkAdapter(id, name, index, NetworkInterfaceType.Ethernet, speed, networks);

        /// <summary>
        /// Gigabit speed keeps Lan and Wifi free of the speed finding.
        /// </summary>
        static readonly LocalNetworkAdapter Lan = Adapter("lan", "LAN", 3, NetworkIssues.GigabitPerSecond, LanNet);
        static readonly LocalNetworkAdapter Wifi = Adapter("wifi", "WiFi", 7, NetworkIssues.GigabitPerSecond, new LocalIpv4Network(WifiIp, IPAddress.Parse("255.255.0.0")));
        static readonly IReadOnlyList<LocalNetworkAdapter> Both = new[] { Lan, Wifi };

        static IPAddress Ip(string s) => IPAddress.Parse(s);

        [Fact]
        public void Device_issue_is_the_first_blocking_finding_else_the_bridged_advisory()
        {
            // One fixed neighbour on the LAN subnet and no 169.254 address, so no mixing finding;
            // the sixth argument alone switches the result from null to the shared Unstable
            // instance.
            var fixedOnly = new[] { Ip("192.168.1.30") };
            Assert.Null(NetworkIssues.ForDevice(Ip("192.168.1.20"), Lan, LanNet, fixedOnly, Both, false));
            Assert.Same(NetworkIssues.Unstable, NetworkIssues.ForDevice(Ip("192.168.1.20"), Lan, LanNet, fixedOnly, Both, true));

            // The subnet finding wins even with the sixth argument true, and it is blocking rather
            // than advisory.
            var offSubnet = NetworkIssues.ForDevice(Ip("10.0.0.5"), Lan, LanNet, fixedOnly, Both, true);
            Assert.Equal("Different subnet: 10.0.0.5 is not on LAN (192.168.1.10/24)", offSubnet.Summary);
            Assert.False(offSubnet.IsAdvisory);

            // With a 169.254 neighbour, an off-subnet fixed device gets the fixed-IP wording,
            // while a 169.254 device itself still gets plain "Different subnet".
            var autoIpNeighbours = new[] { Ip("169.254.3.4") };
            Assert.StartsWith("Fixed IP on a different subnet", NetworkIssues.ForDevice(Ip("10.0.0.5"), Lan, LanNet, autoIpNeighbours, Both, false).Summary);
            Assert.StartsWith("Different subnet", NetworkIssues.ForDevice(Ip("169.254.9.9"), Lan, LanNet, autoIpNeighbours, Both, false).Summary);

            // No network on the adapter: only a device that no adapter can reach is reported.
            Assert.Null(NetworkIssues.ForDevice(Ip("10.1.5.5"), Lan, null, fixedOnly, Both, false));
            // With no adapters to offer, the list in the details prints as "(none)".
            Assert.EndsWith("(none). It can be seen but not controlled — put the device and one of these adapters on the same subnet.",
                NetworkIssues.ForDevice(Ip("10.1.5.5"), Lan, null, fixedOnly, new LocalNetworkAdapter[0], false).Details);

            // The seventh argument lists other local addresses the device arrived on; WifiIp is
            // resolved back to the WiFi adapter's name.
            var bridged = NetworkIssues.ForDevice(Ip("192.168.1.20"), Lan, LanNet, fixedOnly, Both, false, new IPAddress[] { WifiIp });
            Assert.True(bridged.IsAdvisory);
            Assert.Equal("Also visible via WiFi (10.1.1.2) — the networks appear to be bridged. Connect from the adapter you want, or ignore the other network.", bridged.Summary);
            // The eighth argument, the chosen adapter's address, appends which adapter the
            // connection uses.
            Assert.EndsWith("Connected via LAN.", NetworkIssues.ForDevice(Ip("192.168.1.20"), Lan, LanNet, fixedOnly, Both, false, new IPAddress[] { WifiIp }, LanIp).Summary);
            // A blocking subnet finding takes precedence over the bridged advisory.
            Assert.False(NetworkIssues.ForDevice(Ip("10.0.0.5"), Lan, LanNet, fixedOnly, Both, false, new IPAddress[] { WifiIp }).IsAdvisory);
        }

        [Fact]
        public void Adapter_findings_fold_into_one_blocking_issue_mixed_then_bridged_then_overlap_then_speed()
        {
            Assert.Null(NetworkIssues.ForAdapter(Lan, null, Both, new[] { Ip("169.254.1.1"), Ip("10.0.0.5") }));
            Assert.Null(NetworkIssues.ForAdapter(Lan, LanNet, Both, new[] { Ip("169.254.1.1"), Ip("192.168.1.5") }));

            // 100,000,000 bps becomes "100 Mbps", and a slow link is blocking.
            var slow = NetworkIssues.ForAdapter(Adapter("lan", "LAN", 3, 100000000L, LanNet), LanNet, Both, new IPAddress[0]);
            Assert.Equal("LAN is connected at 100 Mbps", slow.Summary);
            Assert.False(slow.IsAdvisory);

            var twin = Adapter("usb", "USB", 9, 0, new LocalIpv4Network(Ip("192.168.1.99"), IPAddress.Parse("255.255.255.0")));
            // All four findings at once: the summary is the mixing one and the details hold one
            // line per finding, in the order mixing, bridged, overlap, speed.
            var all = NetworkIssues.ForAdapter(Adapter("lan", "LAN", 3, 100000000L, LanNet), LanNet, new[] { Lan, Wifi, twin },
                new[] { Ip("169.254.1.1"), Ip("10.0.0.5") },
                new[] { new IPAddress[] { WifiIp }, new IPAddress[] { WifiIp, WifiIp } });

            Assert.Equal("Fixed-IP and auto-IP devices are mixed on this network", all.Summary);
            var details = all.Details.Split('\n');
            Assert.Equal(4, details.Length);
            // Two arrival lists, the second repeating WifiIp, count as 2 amps.
            Assert.StartsWith("2 amps are heard on both LAN and WiFi (10.1.1.2)", details[1]);
            Assert.StartsWith("LAN and USB are both on 192.168.1.0/24", details[2]);
            Assert.StartsWith("LAN is connected at 100 Mbps", details[3]);
            // With only the bridged finding it becomes the summary, counting 1 amp.
            Assert.Equal("Bridged with WiFi: 1 amp visible on both",
                NetworkIssues.ForAdapter(Lan, LanNet, Both, new IPAddress[0], new[] { new IPAddress[] { WifiIp } }).Summary);
        }

        [Fact]
        public void Wrong_egress_is_reachable_for_a_discovered_device_and_otherwise_names_the_adapter_windows_would_use()
        {
            // Any diagnosis other than wrong egress comes back as the same instance, and null
            // stays null.
            var reachable = new DiscoveryTcpDiagnostics.ConnectivityDiagnosis { Kind = Kind.NoAnswer };
            Assert.Same(reachable, NetworkIssues.Interpret(reachable, ObservedNetworkSource.Discovery, "LAN", Both));
            Assert.Null(NetworkIssues.Interpret(null, ObservedNetworkSource.Discovery, "LAN", Both));

            // EgressInterfaceIndex 7 matches the WiFi adapter's index.
            var wrong = new DiscoveryTcpDiagnostics.ConnectivityDiagnosis { Kind = Kind.WrongEgressInterface, Summary = "s", Details = "d", EgressInterfaceIndex = 7 };

            // A device heard by discovery is bound to that adapter, so wrong egress is turned into
            // Reachable and the original details "d" follow an explanation.
            var discovered = NetworkIssues.Interpret(wrong, ObservedNetworkSource.Discovery, "LAN", Both);
            Assert.Equal(Kind.Reachable, discovered.Kind);
            Assert.Equal("Almevio binds the connection to LAN, the adapter the device was heard on. d", discovered.Details);
            // A fifth argument names the adapter actually used and replaces that explanation.
            Assert.StartsWith("Connected via WiFi: ", NetworkIssues.Interpret(wrong, ObservedNetworkSource.Discovery, "LAN", Both, "WiFi").Details);

            // For a subnet fallback the kind stays, and the summary names the adapter found by
            // interface index.
            var fallback = NetworkIssues.Interpret(wrong, ObservedNetworkSource.SubnetFallback, "LAN", Both);
            Assert.Equal(Kind.WrongEgressInterface, fallback.Kind);
            Assert.Equal("Windows would send traffic for this device via WiFi", fallback.Summary);
            // The input diagnosis is left unchanged: Interpret returns a new object.
            Assert.Equal("s", wrong.Summary);
            // Index 12 matches no adapter, so the summary quotes the raw interface number.
            wrong.EgressInterfaceIndex = 12;
            Assert.Equal("Windows would send traffic for this device via another adapter (interface 12)",
                NetworkIssues.Interpret(wrong, ObservedNetworkSource.SubnetFallback, "LAN", Both).Summary);
        }

        /// <summary>
        /// Stub device whose only varying datum is the observed network; every other member is a
        /// fixed constant.
        /// </summary>
        sealed class Found : IDeviceDiscoveredInfo
        {
            readonly ObservedNetwork _observed;
            public Found(ObservedNetwork observed) => _observed = observed;
            public DeviceArchitecture Architecture => default;
            public uint DeviceHandle => 1;
            public string DeviceName => "amp";
            public int FirmwareVersion => 1;
            public int InputChannelCount => 4;
            public int InterfaceNo => 1;
            public int ReportedInterfaceNo => 1;
            public bool IsAuthenticated => true;
            public bool IsDanteInstalled => false;
            public int ModelNo => 3544;
            public string OemBrandId => "";
            public string OemBrandName => "";
            public string OemModelName => "Amp";
            public int OutputChannelCount => 4;
            public IPAddress LocalIpAddress => null;
            public int Port => 0;
            public DateTime? LastSeen => null;
            public Task<bool> IsOnNetwork(IPAddress nic, CancellationToken ct) => Task.FromResult(false);
            public ObservedNetwork GetObservedNetwork() => _observed;
            public IReadOnlyList<IPAddress> OtherArrivalAdapters => new IPAddress[0];
            public bool IsChosenAdapter => false;
            public bool IsUnresolvable => false;
        }

        [Fact]
        public void Devices_are_placed_under_the_local_adapter_they_were_heard_on_else_under_the_unknown_card()
        {
            var onLan = new Found(new ObservedNetwork(LanIp, ObservedNetworkSource.Discovery));
            var onGone = new Found(new ObservedNetwork(Ip("172.16.0.1"), ObservedNetworkSource.SubnetFallback));
            var unknown = new Found(ObservedNetwork.Unknown);

            var placed = NetworkPlacement.PlaceEach(new[] { onLan, onGone, unknown }, new List<IPAddress> { LanIp, WifiIp });

            Assert.Equal((LanIp, ObservedNetworkSource.Arrival), (placed[onLan].Address, placed[onLan].Source));
            Assert.Equal((IPAddress.Broadcast, ObservedNetworkSource.SubnetFallback), (placed[onGone].Address, placed[onGone].Source));
            Assert.Equal((IPAddress.Broadcast, ObservedNetworkSource.Unknown), (placed[unknown].Address, placed[unknown].Source));
        }

        [Fact]
        public async Task Loopback_check_a_listener_or_a_refusal_is_reachable_another_source_address_is_wrong_egress_and_cancel_cancels()
        {
            var loopback = IPAddress.Loopback;
            // Port 0 lets the OS choose a free port, read back from the bound endpoint.
            var listener = new TcpListener(loopback, 0);
            listener.Start();
            var open = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                var accepted = await DiscoveryTcpDiagnostics.DiagnoseAsync(loopback, loopback, TimeSpan.FromSeconds(5), null, open, CancellationToken.None);
                Assert.Equal(Kind.Reachable, accepted.Kind);
                Assert.Contains("accepted a connection on port " + open, accepted.Details);

                var elsewhere = await DiscoveryTcpDiagnostics.DiagnoseAsync(loopback, IPAddress.Parse("127.0.0.2"), TimeSpan.FromSeconds(5), null, open, CancellationToken.None);
                Assert.Equal(Kind.WrongEgressInterface, elsewhere.Kind);
                Assert.Equal("Traffic for 127.0.0.1 leaves from 127.0.0.1", elsewhere.Summary);
            }
            finally
            {
                listener.Stop();
            }

            // After Stop the port refuses, and a refusal still counts as Reachable because the
            // host answered.
            var refused = await DiscoveryTcpDiagnostics.DiagnoseAsync(loopback, loopback, TimeSpan.FromSeconds(5), null, open, CancellationToken.None);
            Assert.Equal(Kind.Reachable, refused.Kind);
            Assert.Contains("answered on port " + open, refused.Details);

            // An already cancelled token must raise an OperationCanceledException or a subclass.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                DiscoveryTcpDiagnostics.DiagnoseAsync(loopback, loopback, TimeSpan.FromSeconds(5), null, open, new CancellationToken(true)));
            // Neither 0 nor 70000 is a usable TCP port, and both give 21, while 3039 is kept.
            Assert.Equal((21, 21, 3039), (DiscoveryTcpDiagnostics.ProbePortFor(0), DiscoveryTcpDiagnostics.ProbePortFor(70000), DiscoveryTcpDiagnostics.ProbePortFor(3039)));
        }
    }
}
