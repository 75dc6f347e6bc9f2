/*
 * Treats two connectable network view models as equal when their Address values are equal, and
 * hashes by Address so that hash-based collections agree with Equals.
 */
using System;
using System.Collections.Generic;
using Daltetia.NetworkConfig.Explorer.Module.ViewModel;

namespace Daltetia.NetworkConfig.Explorer.Module.Comparers
{
    class ConnectableNetworkVMComparer : IEqualityComparer<ConnectableNetworkViewModel>
    {
        public bool Equals(ConnectableNetworkViewModel x, ConnectableNetworkViewModel y)
        {
            return x.Address.Equals(y.Address);
        }

        public int GetHashCode(ConnectableNetworkViewModel obj)
        {
            return obj.Address.GetHashCode();
        }
    }
}
