/*
 * Adds network details to device info for a discovered device, along with a cancellable
 * asynchronous check of whether it is on the network of a given interface address.
 */
using System;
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

        bool IsUnresolvable { get; }
    }
}
