/*
 * Contract exposing the physical and virtual supervisor providers and whether any devices exist,
 * plus discovery availability with a change event.
 */
namespace Daltetia.Host.Infrastructure;

using System;
using Daltetia.IO;

public interface IAttachedDeviceSupervisors
{
    bool AnyDevices { get; }
    DiscoveryServiceAvailability Availability { get; }
    IDeviceSupervisorProvider Physical { get; }
    IDeviceSupervisorProvider Virtual { get; }

    event EventHandler<EventArgs> AvailabilityChanged;
}
