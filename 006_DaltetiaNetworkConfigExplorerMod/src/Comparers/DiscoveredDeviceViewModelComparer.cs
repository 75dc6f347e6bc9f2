using System.Collections.Generic;
using Daltetia.NetworkConfig.Explorer.Module.ViewModel;

namespace Daltetia.NetworkConfig.Explorer.Module.Comparers
{
    /// <summary>
    /// Two view models are the same device when their DeviceHandle values match, whatever else
    /// differs.
    /// </summary>
    internal class DiscoveredDeviceViewModelComparer : IEqualityComparer<DiscoveredDeviceViewModel>
    {
        public bool Equals(DiscoveredDeviceViewModel x, DiscoveredDeviceViewModel y)
        {
            return x.DeviceHandle.Equals(y.DeviceHandle);
        }

        public int GetHashCode(DiscoveredDeviceViewModel obj)
        {
            return obj.DeviceHandle.GetHashCode();
        }

    }

    /// <summary>Compares by address, by adapter and by network mask: two cards can share an address while bridged,
    /// so one address on two adapters is two rows.</summary>
    internal class ConnectableNetworkWithDevicesVMComparer : IEqualityComparer<ConnectableNetworkWithDevicesViewModel>
    {
        public bool Equals(ConnectableNetworkWithDevicesViewModel x, ConnectableNetworkWithDevicesViewModel y)
        {
            // The static Equals treats two missing networks as an equal mask.
            return x.Address.Equals(y.Address) && x.Adapter.Id == y.Adapter.Id && Equals(x.Network?.Mask, y.Network?.Mask);
        }

        public int GetHashCode(ConnectableNetworkWithDevicesViewModel obj)
        {
            // The hash uses the address only, which stays consistent with Equals. Rows sharing an
            // address on different adapters share a bucket but stay distinct.
            return obj.Address.GetHashCode();
        }
    }

    /// <summary>Compares by address, by adapter and by network mask, so each network on an adapter is a row of its own.</summary>
    internal class ConnectableNetworkVMComparer : IEqualityComparer<ConnectableNetworkViewModel>
    {
        public bool Equals(ConnectableNetworkViewModel x, ConnectableNetworkViewModel y)
        {
            return x.Address.Equals(y.Address) && x.Adapter.Id == y.Adapter.Id && Equals(x.Network?.Mask, y.Network?.Mask);
        }

        public int GetHashCode(ConnectableNetworkViewModel obj)
        {
            return obj.Address.GetHashCode();
        }
    }
}
