using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Daltetia.IO
{
    public sealed class LocalNetworkAdapter
    {
        public LocalNetworkAdapter(
            string id, 
            string name, 
            int interfaceIndex, 
            NetworkInterfaceType type, 
            long speed,
            IReadOnlyList<LocalIpv4Network> ipv4Networks)
        {
            // Null id, name and network list are replaced with empty values, so readers never
            // receive null from these properties.
            Id = id ?? string.Empty;
            Name = name ?? string.Empty;
            InterfaceIndex = interfaceIndex;
            Type = type;
            Speed = speed;
            Ipv4Networks = ipv4Networks ?? Array.Empty<LocalIpv4Network>();
        }

        public string Id { get; }

        public string Name { get; }

        public int InterfaceIndex { get; }

        public NetworkInterfaceType Type { get; }

        public long Speed { get; }

        public IReadOnlyList<LocalIpv4Network> Ipv4Networks { get; }

        /// <summary>
        /// Only these two interface types count as Ethernet; wireless and every other type report
        /// false.
        /// </summary>
        public bool IsEthernet => Type == NetworkInterfaceType.Ethernet 
                               || Type == NetworkInterfaceType.GigabitEthernet;

        public override string ToString() => $"{Name} [{string.Join(", ", Ipv4Networks)}]";
    }
}
