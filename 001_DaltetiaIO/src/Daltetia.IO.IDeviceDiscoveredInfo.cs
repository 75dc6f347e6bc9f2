/*
 * Device info extended with discovery details. These are the local IP address and port the device
 * was seen on, when it was last seen, an async membership test against a NIC address, the observed
 * network, and flags about adapter choice and resolvability.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetia.IO
{
    public interface IDeviceDiscoveredInfo : IDeviceInfo
    {
        IPAddress LocalIpAddress { get; }
        int Port { get; }
        DateTime? LastSeen { get; }

        Task<bool> IsOnNetwork(IPAddress nicAddress, CancellationToken ct);

        ObservedNetwork GetObservedNetwork();

        IReadOnlyList<IPAddress> OtherArrivalAdapters { get; }

        bool IsChosenAdapter { get; }

        bool IsUnresolvable { get; }
    }
}
