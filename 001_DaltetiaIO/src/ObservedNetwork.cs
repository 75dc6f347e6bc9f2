/*
 * Records the local NIC address through which a device was observed and where that observation
 * came from. A shared Unknown instance stands in when no address is known, and ToString then
 * prints "Unknown adapter".
 */
using System.Net;

namespace Daltetia.IO
{
    public sealed class ObservedNetwork
    {
        public static ObservedNetwork Unknown { get; } = new ObservedNetwork(null, ObservedNetworkSource.Unknown);

        public ObservedNetwork(IPAddress nicAddress, ObservedNetworkSource source)
        {
            NicAddress = nicAddress;
            // A null address forces Source to Unknown whatever source was passed, so IsKnown being
            // true guarantees that NicAddress is non-null.
            Source = nicAddress == null ? ObservedNetworkSource.Unknown : source;
        }

        public IPAddress NicAddress { get; }

        public ObservedNetworkSource Source { get; }

        public bool IsKnown => Source != ObservedNetworkSource.Unknown;

        /// <summary>
        /// Relies on that guarantee to call Equals on NicAddress without a null check; an unknown
        /// network contains nothing.
        /// </summary>
        public bool Contains(IPAddress nicAddress) => IsKnown && NicAddress.Equals(nicAddress);

        public override string ToString() => IsKnown ? $"{NicAddress} ({Source})" : "Unknown adapter";
    }
}
