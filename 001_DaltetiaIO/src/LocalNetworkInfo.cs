/*
 * Turns the machine's usable network interfaces into LocalNetworkAdapter snapshots through an
 * injected enumeration function. The function is invoked again on every GetAdapters call, so each
 * call reflects current interface state, and tests can supply their own interfaces. Interfaces
 * that are down, loopback, or have no masked IPv4 address are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Daltetia.IO
{
    public sealed class LocalNetworkInfo : ILocalNetworkInfo
    {
        private readonly Func<IEnumerable<NetworkInterface>> _interfaces;

        public LocalNetworkInfo(Func<IEnumerable<NetworkInterface>> interfaces)
        {
            _interfaces = interfaces ?? throw new ArgumentNullException(nameof(interfaces));
        }

        public IReadOnlyList<LocalNetworkAdapter> GetAdapters()
        {
            var result = new List<LocalNetworkAdapter>();

            // Each interface is handled inside its own try, so a failure on one does not lose the
            // adapters already collected.
            foreach (var nic in _interfaces())
            {
                try
                {
                    // Only interfaces that are up and are not loopback go on to have their
                    // addresses read.
                    if (nic.OperationalStatus != OperationalStatus.Up
                        || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }

                    var properties = nic.GetIPProperties();

                    // Keeps only IPv4 unicast entries that report a mask, and pairs each address
                    // with that mask.
                    var ipv4 = properties.UnicastAddresses
                        .Where(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork
                                     && ua.IPv4Mask != null)
                        .Select(ua => new LocalIpv4Network(ua.Address, ua.IPv4Mask))
                        .ToList();

                    // An interface with no usable IPv4 network is left out entirely.
                    if (ipv4.Count == 0)
                    {
                        continue;
                    }

                    result.Add(new LocalNetworkAdapter(
                        id: nic.Id,
                        name: nic.Name,
                        interfaceIndex: GetIpv4Index(properties),
                        type: nic.NetworkInterfaceType,
                        speed: SafeSpeed(nic),
                        ipv4Networks: ipv4));
                }
                catch (NetworkInformationException ex)
                {
                    // Logs the failure to the console and skips this interface; other exception
                    // types are not caught and end the whole call.
                    Console.WriteLine($"{nameof(LocalNetworkInfo)}.{nameof(GetAdapters)} skipping {nic.Name}: {ex.Message}");
                }
            }

            return result;
        }

        private static int GetIpv4Index(IPInterfaceProperties properties)
        {
            try
            {
                // A null IPv4 property set and a NetworkInformationException both fall back to
                // index 0.
                return properties.GetIPv4Properties()?.Index ?? 0;
            }
            catch (NetworkInformationException)
            {
                return 0;
            }
        }

        private static long SafeSpeed(NetworkInterface nic)
        {
            try
            {
                // If reading Speed throws NetworkInformationException, the speed falls back to 0.
                return nic.Speed;
            }
            catch (NetworkInformationException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Shared instance built on NetworkInterface.GetAllNetworkInterfaces as a method group, so
        /// the operating system is queried anew on each GetAdapters call.
        /// </summary>
        public static ILocalNetworkInfo Default { get; } = new LocalNetworkInfo(NetworkInterface.GetAllNetworkInterfaces);
    }
}
