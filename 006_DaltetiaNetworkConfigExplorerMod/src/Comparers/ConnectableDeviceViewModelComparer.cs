/*
 * Treats two view models as equal when their DeviceHandle values match, so sets and dictionaries
 * key devices by handle.
 */
namespace Daltetia.NetworkConfig.Explorer.Module.Comparers
{
    using System.Collections.Generic;
    using Daltetia.NetworkConfig.Explorer.Module.ViewModel;

    internal class ConnectableDeviceViewModelComparer : IEqualityComparer<ConnectableDeviceViewModel>
    {
        public bool Equals(ConnectableDeviceViewModel x, ConnectableDeviceViewModel y)
        {
            // Both arguments must be non-null, since each is dereferenced.
            return x.DeviceHandle.Equals(y.DeviceHandle);
        }

        public int GetHashCode(ConnectableDeviceViewModel obj)
        {
            return obj.DeviceHandle.GetHashCode();
        }
    }
}
