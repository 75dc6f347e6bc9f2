/*
 * Tests Daltetia.IO using hand-built subclasses of the System.Net.NetworkInformation types, so
 * LocalNetworkInfo is given a function that returns fake adapters instead of reading the machine's
 * own. The fakes return fixed values, and an adapter can be set to throw from its IP properties,
 * its speed or its IPv4 index, as a vanished adapter does. Further tests check LocalIpv4Network's
 * mask arithmetic, ObservedNetwork, the discovery metadata attribute and PresetSlotRemapTable, the
 * last built with two stub remappers that record or change their input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Daltetia.Data;
using Daltetia.IO;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>Daltetia.IO: the local adapters and subnets that discovery places devices on, the discovery metadata and the preset slot remap table.</summary>
    public class IOTests
    {
        /// <summary>
        /// One fixed unicast address; a null mask yields a null IPv4Mask, as for an IPv6 address or
        /// an IPv4 address without a mask.
        /// </summary>
        sealed class Ip : UnicastIPAddressInformation
        {
            readonly IPAddress _address, _mask;
            public Ip(string address, string mask) { _address = IPAddress.Parse(address); _mask = mask == null ? null : IPAddress.Parse(mask); }
            public override IPAddress Address => _address;
            public override IPAddress IPv4Mask => _mask;
            public override bool IsDnsEligible => false;
            public override bool IsTransient => false;
            public override long AddressPreferredLifetime => 0;
            public override long AddressValidLifetime => 0;
            public override long DhcpLeaseLifetime => 0;
            public override DuplicateAddressDetectionState DuplicateAddressDetectionState => DuplicateAddressDetectionState.Preferred;
            public override PrefixOrigin PrefixOrigin => PrefixOrigin.Manual;
            public override SuffixOrigin SuffixOrigin => SuffixOrigin.Manual;
        }

        /// <summary>
        /// Only Count and enumeration are overridden, which is all that iterating over the
        /// addresses uses.
        /// </summary>
        sealed class Addresses : UnicastIPAddressInformationCollection
        {
            readonly List<UnicastIPAddressInformation> _items;
            public Addresses(IEnumerable<UnicastIPAddressInformation> items) { _items = items.ToList(); }
            public override int Count => _items.Count;
            public override IEnumerator<UnicastIPAddressInformation> GetEnumerator() => _items.GetEnumerator();
        }

        sealed class Ipv4Properties : IPv4InterfaceProperties
        {
            public int IndexValue;
            public override int Index => IndexValue;
            public override bool IsAutomaticPrivateAddressingActive => false;
            public override bool IsAutomaticPrivateAddressingEnabled => false;
            public override bool IsDhcpEnabled => false;
            public override bool IsForwardingEnabled => false;
            public override int Mtu => 1500;
            public override bool UsesWins => false;
        }

        /// <summary>
        /// Only the unicast addresses and the IPv4 properties carry test data; every other
        /// collection throws NotSupportedException.
        /// </summary>
        sealed class Properties : IPInterfaceProperties
        {
            public UnicastIPAddressInformationCollection Unicast;
            public Func<IPv4InterfaceProperties> Ipv4;
            public override UnicastIPAddressInformationCollection UnicastAddresses => Unicast;
            /// <summary>
            /// Ipv4 is a delegate, so a missing index throws only when the IPv4 properties are
            /// asked for, not when the adapter is built.
            /// </summary>
            public override IPv4InterfaceProperties GetIPv4Properties() => Ipv4();
            public override IPv6InterfaceProperties GetIPv6Properties() => throw new NotSupportedException();
            public override IPAddressInformationCollection AnycastAddresses => throw new NotSupportedException();
            public override IPAddressCollection DhcpServerAddresses => throw new NotSupportedException();
            public override IPAddressCollection DnsAddresses => throw new NotSupportedException();
            public override string DnsSuffix => "";
            public override GatewayIPAddressInformationCollection GatewayAddresses => throw new NotSupportedException();
            public override bool IsDnsEnabled => false;
            public override bool IsDynamicDnsEnabled => false;
            public override MulticastIPAddressInformationCollection MulticastAddresses => throw new NotSupportedException();
            public override IPAddressCollection WinsServersAddresses => throw new NotSupportedException();
        }

        /// <summary>An adapter as the system reports it; Failing makes its properties throw as a vanished adapter does.</summary>
        sealed class Adapter : NetworkInterface
        {
            /// <summary>
            /// Nick serves as Id (wrapped in braces), Name and Description alike.
            /// </summary>
            public string Nick;
            public OperationalStatus Status = OperationalStatus.Up;
            public NetworkInterfaceType Kind = NetworkInterfaceType.Ethernet;
            /// <summary>
            /// Setting LinkSpeed or Ipv4Index to null makes Speed or GetIPv4Properties throw
            /// NetworkInformationException.
            /// </summary>
            public long? LinkSpeed = 1000000000;
            public int? Ipv4Index = 7;
            public bool Failing;
            public UnicastIPAddressInformation[] Unicast = new UnicastIPAddressInformation[0];

            public override string Id => "{" + Nick + "}";
            public override string Name => Nick;
            public override string Description => Nick;
            public override OperationalStatus OperationalStatus => Status;
            public override NetworkInterfaceType NetworkInterfaceType => Kind;
            public override long Speed => LinkSpeed ?? throw new NetworkInformationException();
            /// <summary>
            /// Each call builds fresh properties from the current field values, so changes made
            /// after construction are seen.
            /// </summary>
            public override IPInterfaceProperties GetIPProperties() => Failing
                ? throw new NetworkInformationException(2)
                : new Properties
                {
                    Unicast = new Addresses(Unicast),
                    Ipv4 = () => Ipv4Index.HasValue ? new Ipv4Properties { IndexValue = Ipv4Index.Value } : throw new NetworkInformationException(),
                };
        }

        static Adapter Lan(string name, string address = "192.168.1.10") =>
            new Adapter { Nick = name, Unicast = new UnicastIPAddressInformation[] { new Ip(address, "255.255.255.0") } };

        [Fact]
        public void GetAdapters_lists_only_up_adapters_other_than_loopback_that_hold_an_IPv4_address_with_a_mask_and_skips_a_failing_one()
        {
            // One adapter per rule: failing properties, a good LAN, a down adapter, loopback, IPv6
            // only, IPv4 without a mask, and a 169.254 address.
            var adapters = new[]
            {
                new Adapter { Nick = "broken", Failing = true },
                Lan("lan"),
                new Adapter { Nick = "down", Status = OperationalStatus.Down, Unicast = Lan("x").Unicast },
                new Adapter { Nick = "loopback", Kind = NetworkInterfaceType.Loopback, Unicast = new UnicastIPAddressInformation[] { new Ip("127.0.0.1", "255.0.0.0") } },
                new Adapter { Nick = "ipv6", Unicast = new UnicastIPAddressInformation[] { new Ip("fe80::1", null) } },
                new Adapter { Nick = "nomask", Unicast = new UnicastIPAddressInformation[] { new Ip("10.0.0.1", null) } },
                Lan("wifi", "169.254.3.4"),
            };

            var listed = new LocalNetworkInfo(() => adapters).GetAdapters();

            // The link-local wifi adapter is still listed, so GetAdapters does not filter on
            // link-local addresses; the order follows the input.
            Assert.Equal(new[] { "lan", "wifi" }, listed.Select(a => a.Name));
        }

        [Fact]
        public void GetAdapters_keeps_only_masked_IPv4_networks_and_reads_index_and_speed_as_zero_when_they_throw()
        {
            var lan = Lan("lan");
            // Of these three, only the last is IPv4 with a mask, so it is the only network that
            // lan reports.
            lan.Unicast = new UnicastIPAddressInformation[] { new Ip("fe80::1", null), new Ip("10.0.0.1", null), new Ip("192.168.1.10", "255.255.255.0") };
            var odd = Lan("odd", "10.1.16.5");
            odd.LinkSpeed = null;
            odd.Ipv4Index = null;

            var listed = new LocalNetworkInfo(() => new[] { lan, odd }).GetAdapters();

            Assert.Equal(new[] { "lan [192.168.1.10/24]", "odd [10.1.16.5/24]" }, listed.Select(a => a.ToString()));
            // odd's IPv4 properties throw, so its index reads as 0, while lan keeps its default of
            // 7.
            Assert.Equal(new[] { 7, 0 }, listed.Select(a => a.InterfaceIndex));
            // odd's Speed throws, so it reads as 0.
            Assert.Equal(new[] { 1000000000L, 0 }, listed.Select(a => a.Speed));
        }

        [Theory]
        [InlineData("192.168.1.10", "255.255.255.0", "192.168.1.200", true)]
        [InlineData("192.168.1.10", "255.255.255.0", "192.168.2.10", false)]
        [InlineData("10.1.16.5", "255.255.240.0", "10.1.31.255", true)]
        [InlineData("10.1.16.5", "255.255.240.0", "10.1.32.1", false)]
        [InlineData("192.168.1.10", "255.255.255.0", "::1", false)]
        [InlineData("192.168.1.10", "255.255.255.0", null, false)]
        public void Network_contains_the_addresses_that_match_it_under_the_mask(string address, string mask, string ip, bool expected)
        {
            var network = new LocalIpv4Network(IPAddress.Parse(address), IPAddress.Parse(mask));

            Assert.Equal(expected, network.Contains(ip == null ? null : IPAddress.Parse(ip)));
        }

        [Fact]
        public void Networks_share_a_subnet_only_with_the_same_mask_and_the_other_address_inside()
        {
            LocalIpv4Network Net(string a, string m) => new LocalIpv4Network(IPAddress.Parse(a), IPAddress.Parse(m));
            var network = Net("10.1.16.5", "255.255.240.0");

            Assert.Equal(20, network.PrefixLength);
            Assert.True(network.SharesSubnetWith(Net("10.1.20.9", "255.255.240.0")));
            // The same address under another mask is a different subnet.
            Assert.False(network.SharesSubnetWith(Net("10.1.20.9", "255.255.255.0")));
            // 40 masked by 240 is 32, not 16, so this address is outside.
            Assert.False(network.SharesSubnetWith(Net("10.1.40.9", "255.255.240.0")));
            Assert.False(network.SharesSubnetWith(null));
        }

        [Theory]
        [InlineData("169.254.3.4", true)]
        [InlineData("169.253.3.4", false)]
        [InlineData("192.254.3.4", false)]
        [InlineData("fe80::1", false)]
        [InlineData(null, false)]
        public void Only_169_254_IPv4_addresses_are_link_local(string ip, bool expected)
        {
            // Only addresses beginning 169.254 qualify; a match in either octet alone is not
            // enough.
            Assert.Equal(expected, LocalIpv4Network.IsLinkLocal(ip == null ? null : IPAddress.Parse(ip)));
        }

        [Fact]
        public void Observed_network_without_an_address_is_unknown_whatever_its_source_and_contains_nothing()
        {
            var nic = IPAddress.Parse("192.168.1.10");
            // The Arrival source given here is reported as Unknown, because the address is null.
            var unknown = new ObservedNetwork(null, ObservedNetworkSource.Arrival);
            var known = new ObservedNetwork(nic, ObservedNetworkSource.SubnetFallback);

            Assert.False(unknown.IsKnown);
            Assert.Equal(ObservedNetworkSource.Unknown, unknown.Source);
            Assert.False(unknown.Contains(nic));
            Assert.True(known.Contains(IPAddress.Parse("192.168.1.10")));
            // A known network contains only its exact address: .11 is refused although it shares
            // the /24.
            Assert.False(known.Contains(IPAddress.Parse("192.168.1.11")));
        }

        [Fact]
        public void Discovery_metadata_refuses_a_blank_name_and_describes_the_hardware_kind_from_the_resources()
        {
            // A whitespace-only name counts as blank.
            var ex = Assert.Throws<ArgumentNullException>(() => new DeviceDiscoveryServiceMetaDataAttribute(" ", false));

            // The message text is passed as the parameter name, so ParamName carries it.
            Assert.Equal("Name not specified or supplied", ex.ParamName);
            // The boolean chooses the hardware kind: false gives Physical, true gives Virtual.
            Assert.Equal("Name: lan [Type: Physical Hardware]", new DeviceDiscoveryServiceMetaDataAttribute("lan", false).ToString());
            Assert.Equal("Name: sim [Type: Virtual Hardware]", new DeviceDiscoveryServiceMetaDataAttribute("sim", true).ToString());
        }

        /// <summary>
        /// Records the source entities it was given and adds 100 to the slot.
        /// </summary>
        sealed class SlotPlus100 : IPresetSlotRemapper
        {
            public IReadOnlyCollection<EntityBase> Seen;
            public int Remap(int slot, IReadOnlyCollection<EntityBase> sourceEntities, IDevice destination) { Seen = sourceEntities; return slot + 100; }
        }

        sealed class BlobReversed : ISnapshotBlobPresetSlotRemapper
        {
            /// <summary>
            /// Reverses the blob, so the test can tell a remapped blob from the original.
            /// </summary>
            public byte[] Remap(byte[] blob, IReadOnlyCollection<EntityBase> sourceEntities, IDevice destination) => Enumerable.Reverse(blob).ToArray();
        }

        [Fact]
        public void Remap_table_holds_remapped_preset_slots_and_snapshot_blobs_and_nothing_else()
        {
            var slot = new PresetComponentNumber { Value = 3 };
            var snap = new SnapData { Value = new byte[] { 1, 2, 3 } };
            var wink = new Wink();
            // The source also holds a second slot (9) that is not among the entities passed to be
            // remapped.
            var source = new EntityBase[] { slot, snap, wink, new PresetComponentNumber { Value = 9 } };
            var slots = new SlotPlus100();

            // The first list is what gets remapped, the second is handed to the remappers as their
            // source, and the destination device is null.
            var table = PresetSlotRemapTable.Build(new EntityBase[] { slot, snap, wink }, source, null, slots, new BlobReversed());

            Assert.True(table.TryGetRemappedValue(slot, out var remappedSlot));
            // Slot 3 plus 100 gives 103.
            Assert.Equal(103, remappedSlot);
            // The remapper received the very source array, not a copy of it.
            Assert.Same(source, slots.Seen);
            Assert.True(table.TryGetRemappedValue(snap, out var remappedBlob));
            // The snapshot blob 1, 2, 3 comes back reversed.
            Assert.Equal(new byte[] { 3, 2, 1 }, remappedBlob);
            // Wink is neither a preset slot nor snapshot data, so it has no entry and the out
            // value is null.
            Assert.False(table.TryGetRemappedValue(wink, out var none));
            Assert.Null(none);
            // The slot that appears only in the source has no entry, because only the first list
            // is remapped.
            Assert.False(table.TryGetRemappedValue(source[3], out _));
        }
    }
}
