/*
 * Describes a device found during discovery. The device's own facts are read through the wrapped
 * DeviceInfo, while connection details, the local address and rack data are held here.
 * GetObservedNetwork decides which local network the device was seen on. It uses the arrival
 * address carried in the connection details first, and otherwise matches LocalIpAddress against
 * local IPv4 adapter networks. Sibling data, when set, tells whether this adapter was chosen and
 * lists the other adapters that saw the same device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Almevio.NET;
using Daltetia.Branding;

namespace Daltetia.IO.Providers
{
    internal sealed class DiscoveredAlmevioDevice : IDeviceDiscoveredInfo, IDeviceInfo
    {
        private readonly ILocalNetworkInfo _localNetworkInfo;

        public short InterfaceVersion { get; set; }

        public IDeviceInfo DeviceInfo { get; set; }

        public IDeviceConnectionDetails ConnectionDetails { get; set; }

        /// <summary>
        /// Each forwarded member reads DeviceInfo, so it must be set before any of them is used, or
        /// a NullReferenceException results.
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

        public string RackLocation { get; set; }

        public string RackPosition { get; set; }

        public DateTime? LastSeen { get; internal set; }

        public bool IsUnresolvable { get; internal set; }

        internal IArrivalSiblings Siblings { get; set; }

        /// <summary>
        /// Without Siblings, the list is empty and IsChosenAdapter is false.
        /// </summary>
        public IReadOnlyList<IPAddress> OtherArrivalAdapters
            => Siblings?.OtherArrivalAdapters(this) ?? Array.Empty<IPAddress>();

        public bool IsChosenAdapter => Siblings?.IsChosenAdapter(this) ?? false;

        internal string ArrivalKey => ArrivalKeyOf(ConnectionDetails);

        /// <summary>
        /// Gives the arrival address as text, or an empty string when no usable arrival address
        /// exists; ArrivalKey is built from it.
        /// </summary>
        internal static string ArrivalKeyOf(IDeviceConnectionDetails details)
            => ArrivalAddressOf(details)?.ToString() ?? string.Empty;

        internal DiscoveredAlmevioDevice()
            : this(LocalNetworkInfo.Default)
        {
        }

        internal DiscoveredAlmevioDevice(ILocalNetworkInfo localNetworkInfo)
        {
            // A null network info falls back to the shared default, so the field is never null.
            _localNetworkInfo = localNetworkInfo ?? LocalNetworkInfo.Default;
        }

        public Task<bool> IsOnNetwork(IPAddress nicAddress, CancellationToken ct)
        {
            // The token can only cancel the work before it starts; once running, the lookup
            // completes.
            return Task.Run(() => GetObservedNetwork().Contains(nicAddress), ct);
        }

        public ObservedNetwork GetObservedNetwork()
        {
            IPAddress arrivalAddress = ArrivalAddressOf(ConnectionDetails);
            if (arrivalAddress != null)
            {
                return new ObservedNetwork(arrivalAddress, ObservedNetworkSource.Arrival);
            }

            // Reached only when no arrival address exists; a null LocalIpAddress is passed on as
            // it is.
            IPAddress fallback = FindMatchingInterfaceBySubnet(LocalIpAddress);
            return fallback == null
                ? ObservedNetwork.Unknown
                : new ObservedNetwork(fallback, ObservedNetworkSource.SubnetFallback);
        }

        internal static IPAddress ArrivalAddressOf(IDeviceConnectionDetails details)
        {
            var bytes = details?.DestinationDeviceIpAddressBytes;
            if (bytes == null || bytes.Length != 4 || bytes.All(b => b == 0))
            {
                return null;
            }
            return new IPAddress(bytes);
        }

        private IPAddress FindMatchingInterfaceBySubnet(IPAddress deviceIp)
        {
            try
            {
                var matches = _localNetworkInfo.GetAdapters()
                    .SelectMany(adapter => adapter.Ipv4Networks
                        .Where(network => network.Contains(deviceIp))
                        .Select(network => new { Adapter = adapter, Address = network.Address }))
                    .ToList();

                if (!matches.Any())
                {
                    return null;
                }

                // When several adapters have a matching network, an Ethernet adapter wins;
                // otherwise the first match is taken.
                var ethernet = matches.FirstOrDefault(m => m.Adapter.IsEthernet);
                return ethernet != null ? ethernet.Address : matches.First().Address;
            }
            catch (Exception ex)
            {
                // Any failure while listing adapters is written to the console and treated as no
                // match, so GetObservedNetwork returns Unknown.
                Console.WriteLine($"Error finding interface by subnet: {ex.Message}");
                return null;
            }
        }
    }
}
