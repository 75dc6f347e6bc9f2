/*
 * Equates connectable network view models that carry devices by Address alone, ignoring all other
 * state, with a matching Address-based hash so that sets, dictionaries and Distinct stay
 * consistent.
 */
using System.Collections.Generic;
using Daltetia.NetworkConfig.Explorer.Module.ViewModel;

namespace Daltetia.NetworkConfig.Explorer.Module.Comparers
{
    class ConnectableNetworkWithDevicesVMComparer : IEqualityComparer<ConnectableNetworkWithDevicesViewModel>
    {
        public bool Equals(ConnectableNetworkWithDevicesViewModel x, ConnectableNetworkWithDevicesViewModel y)
        {
            return x.Address.Equals(y.Address);
        }

        public int GetHashCode(ConnectableNetworkWithDevicesViewModel obj)
        {
            return obj.Address.GetHashCode();
        }
    }
}
