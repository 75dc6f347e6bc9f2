/*
 * Collects the IPv4 unicast addresses of this machine's network interfaces that can carry
 * multicast discovery traffic.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Daltetia.StackLib
{
    internal sealed class LocalIpAddressesProvider
    {
        public List<IPAddress> Fetch()
        {
            var result = new List<IPAddress>();

            var nics = NetworkInterface.GetAllNetworkInterfaces();

            for (var i = 0; i < nics.Length; i++)
            {
                var networkInterface = nics[i];

                if (networkInterface == null) continue;

                var ipInterfaceProperties = networkInterface.GetIPProperties();

                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;

                if (!networkInterface.SupportsMulticast) continue;

                foreach (var info in ipInterfaceProperties.UnicastAddresses)
                {
                    if (info.Address.Equals(IPAddress.Loopback)) continue;

                    if (info.Address.AddressFamily != AddressFamily.InterNetwork) continue;

                    if (networkInterface.OperationalStatus != OperationalStatus.Up) continue;

                    result.Add(info.Address);
                }
            }

            return result;
        }
    }
}
