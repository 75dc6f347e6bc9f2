using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Daltetia.Configuration;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// The devices that the physical discovery service has found, connected or not. It wraps the
    /// same (shared) discovery service that the physical supervisor starts: the one named by
    /// PhysicalDeviceDiscoverySection.DiscoveryProviderName. With no such service the list stays
    /// empty and no events are raised.
    /// </summary>
    [Export(typeof(AvailableDeviceSupervisor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class AvailableDeviceSupervisor
    {
        private readonly IDeviceDiscoveryService _discoveryService;

        [ImportingConstructor]
        public AvailableDeviceSupervisor(
            [ImportMany] IEnumerable<Lazy<IDeviceDiscoveryService, IDeviceDiscoveryServiceMetaData>> discoveryServices)
        {
            var name = PhysicalDeviceDiscoverySection.Default?.DiscoveryProviderName;
            _discoveryService = discoveryServices.FirstOrDefault(i => !i.Metadata.IsVirtual && i.Metadata.Name == name)?.Value;
            if (_discoveryService == null)
                return;

            _discoveryService.DeviceFound += (s, e) => DeviceFound?.Invoke(this, e);
            _discoveryService.DeviceLost += (s, e) => DeviceLost?.Invoke(this, e);
        }

        /// <summary>
        /// Raised on the discovery service's thread for every arrival of a device on an adapter.
        /// </summary>
        public event EventHandler<IDeviceDiscoveredInfo> DeviceFound;

        public event EventHandler<IDeviceDiscoveredInfo> DeviceLost;

        /// <summary>
        /// One entry per adapter binding a device was heard on, including bindings already gone
        /// (LastSeen set).
        /// </summary>
        public List<IDeviceDiscoveredInfo> DiscoveredDevicesCopy() =>
            _discoveryService?.DiscoveredDevices().ToList() ?? new List<IDeviceDiscoveredInfo>();

        /// <summary>
        /// Asks the discovery service to connect one entry per device. The supervisor then builds
        /// the device from the connection. Each entry that connected becomes its device's chosen
        /// adapter.
        /// </summary>
        public async Task<Dictionary<IDeviceInfo, bool>> RequestConnection(IEnumerable<IDeviceDiscoveredInfo> devices)
        {
            if (_discoveryService == null)
                return new Dictionary<IDeviceInfo, bool>();

            var oneEach = devices.GroupBy(d => d.DeviceHandle).Select(g => g.First()).ToList();
            var result = await _discoveryService.RequestConnection(oneEach).ConfigureAwait(false);

            if (_discoveryService is IDeviceAdapterChoice choice)
            {
                foreach (var connected in result.Where(r => r.Value).Select(r => r.Key).OfType<IDeviceDiscoveredInfo>())
                    choice.ChooseAdapter(connected);
            }

            return result;
        }
    }
}
