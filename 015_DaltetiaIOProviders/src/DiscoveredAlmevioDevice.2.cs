/*
 * Represents a device found on the network, passing its identity properties through to the wrapped
 * DeviceInfo and adding connection and rack details. It also works out which local IPv4 address
 * reaches the device. The first IsOnNetwork call starts a lazy background lookup that tries subnet
 * matching across active non-loopback adapters. If that finds nothing, it asks the operating
 * system's routing table through a connected UDP socket. The result is computed once per instance
 * and reused by later calls.
 */
#nullable enable
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Almevio.NET;
using Daltetia.Branding;
using Daltetia.Data;

#pragma warning disable CA1416 // Platform Compatibility

namespace Daltetia.IO.Providers
{
    internal sealed class DiscoveredAlmevioDevice : IDeviceDiscoveredInfo, IDeviceInfo
    {
        /// <summary>
        /// Created once per instance and never reset. The lookup reads LocalIpAddress as it stands
        /// at the first IsOnNetwork call, so changing that address afterwards does not change the
        /// result.
        /// </summary>
        private readonly Lazy<Task<IPAddress>> _nicAddressTask;


        public short InterfaceVersion { get; set; }
        public IDeviceInfo DeviceInfo { get; set; }
        public IDeviceConnectionDetails ConnectionDetails { get; set; }
        /// <summary>
        /// These pass-throughs dereference DeviceInfo, so it must be set before any of them is
        /// read.
        /// </summary>
        public DeviceArchitecture Architecture => DeviceInfo.Architecture;
        public uint DeviceHandle => DeviceInfo.DeviceHandle;
        public string DeviceName => DeviceInfo.DeviceName;
        public int FirmwareVersion => DeviceInfo.FirmwareVersion;
        public int InputChannelCount => DeviceInfo.InputChannelCount;
        public int InterfaceNo => DeviceInfo.InterfaceNo;
        public int ReportedInterfaceNo => DeviceInfo.ReportedInterfaceNo;
        public bool IsAuthenticated => DeviceInfo.IsAuthenticated;
        public bool IsDanteInstalled => DeviceInfo.IsDanteInstalled;
        public int ModelNo => DeviceInfo.ModelNo;
        public string OemBrandId => DeviceInfo.OemBrandId;
        public string OemBrandName => DeviceInfo.OemBrandName;
        public string OemModelName => DeviceInfo.OemModelName;
        public int OutputChannelCount => DeviceInfo.OutputChannelCount;

        public IPAddress LocalIpAddress { get; internal set; }
        public int Port { get; internal set; }
        public String RackLocation { get; set; }
        public String RackPosition { get; set; }
        public DateTime? LastSeen { get; internal set; }
        public bool IsUnresolvable { get; internal set; }


        internal DiscoveredAlmevioDevice()
        {
            _nicAddressTask = new Lazy<Task<IPAddress>>(() => Task.Run(() => GetLocalInterfaceAddress()));
        }


        /// <summary>
        /// Compares the caller's adapter address with the looked-up one. A failed lookup yields
        /// null, which does not equal a non-null nicAddress, so the result is false. Cancelling ct
        /// cancels only this continuation, not the shared lookup.
        /// </summary>
        public Task<bool> IsOnNetwork(IPAddress nicAddress, CancellationToken ct)
        {
            return _nicAddressTask.Value
                .ContinueWith(task =>
                {
                    var result = nicAddress.Equals(task.Result);
                    return result;
                }, ct);
        }


        private IPAddress GetLocalInterfaceAddress()
        {
            var deviceIp = LocalIpAddress;

            // First try to find the network interface by subnet matching
            var matchingInterface = FindMatchingInterfaceBySubnet(deviceIp);
            if (matchingInterface != null)
                return matchingInterface;

            // Fall back to the routing table
            using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                // Connecting a UDP socket sends no packet. It only makes the operating system
                // choose a route and bind a local endpoint, whose address belongs to the outgoing
                // adapter. The port is only a required argument.
                socket.Connect(deviceIp, 1);
                if (socket.LocalEndPoint is IPEndPoint localEndpoint)
                {
                    return localEndpoint.Address;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error determining network interface for {deviceIp}: {ex.Message}");
            }

            // Reached when the connect throws or the endpoint is not an IPEndPoint; the error is
            // only written to the console.
            return null;
        }

        private IPAddress FindMatchingInterfaceBySubnet(IPAddress deviceIp)
        {
            try
            {
                var deviceInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(ni => ni.OperationalStatus == OperationalStatus.Up &&
                               ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .ToList();

                var matchingInterfaces = deviceInterfaces
                    .SelectMany(ni => ni.GetIPProperties().UnicastAddresses
                        .Where(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork)
                        .Select(ua => new
                        {
                            Interface = ni,
                            Address = ua.Address,
                            IsOnSameSubnet = IsOnSameSubnet(deviceIp, ua.Address, ua.IPv4Mask)
                        }))
                    .Where(x => x.IsOnSameSubnet)
                    .ToList();

                if (!matchingInterfaces.Any())
                    return null;

                // Prefer an Ethernet interface if there are multiple matches
                var preferredInterface = matchingInterfaces
                    .FirstOrDefault(x => x.Interface.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                                       x.Interface.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet);

                // When several adapters share the device's subnet, the first Ethernet or Gigabit
                // Ethernet match wins; otherwise the first match in enumeration order is used.
                return preferredInterface?.Address ?? matchingInterfaces.First().Address;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error finding interface by subnet: {ex.Message}");
                return null;
            }
        }

        private bool IsOnSameSubnet(IPAddress deviceIp, IPAddress interfaceIp, IPAddress subnetMask)
        {
            // A unicast address without an IPv4 mask cannot be compared, so it counts as a
            // different subnet.
            if (subnetMask == null) return false;

            var deviceBytes = deviceIp.GetAddressBytes();
            var interfaceBytes = interfaceIp.GetAddressBytes();
            var maskBytes = subnetMask.GetAddressBytes();

            for (int i = 0; i < deviceBytes.Length; i++)
            {
                if ((deviceBytes[i] & maskBytes[i]) != (interfaceBytes[i] & maskBytes[i]))
                    return false;
            }
            return true;
        }
    }
}
