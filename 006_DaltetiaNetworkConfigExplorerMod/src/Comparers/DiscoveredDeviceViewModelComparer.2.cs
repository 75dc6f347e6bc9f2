/*
 * Treats discovered device view models as the same device when their DeviceHandle values are
 * equal, with hashing on DeviceHandle to keep hash lookups consistent with Equals.
 */
using System.Collections.Generic;
using Daltetia.NetworkConfig.Explorer.Module.ViewModel;

namespace Daltetia.NetworkConfig.Explorer.Module.Comparers
{
    class DiscoveredDeviceViewModelComparer : IEqualityComparer<DiscoveredDeviceViewModel>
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
}
