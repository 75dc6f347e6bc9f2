using System.Collections.Generic;
using System.Linq;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Two adapter snapshots are equal when the adapter and everything read from it (name, type,
    /// speed, IPv4 networks in order) are the same, so a changed adapter diffs as remove plus add.
    /// </summary>
    public sealed class NetworkInterfacesComparer : IEqualityComparer<LocalNetworkAdapter>
    {
        public bool Equals(LocalNetworkAdapter x, LocalNetworkAdapter y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            return x.Id == y.Id
                && x.Name == y.Name
                && x.InterfaceIndex == y.InterfaceIndex
                && x.Type == y.Type
                && x.Speed == y.Speed
                && x.Ipv4Networks.SequenceEqual(y.Ipv4Networks);
        }

        public int GetHashCode(LocalNetworkAdapter obj) => obj == null ? 0 : (obj.Id.GetHashCode() * 397) ^ obj.InterfaceIndex;
    }
}
