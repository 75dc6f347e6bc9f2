/*
 * Contracts for discovery: one exposes availability, a change event and separate physical and
 * virtual supervisor providers; the other dials unconnected devices, either all of them or a given
 * set.
 */
using System;
using System.Collections.Generic;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure
{
    public interface IAttachedDeviceSupervisors
    {
        bool AnyDevices { get; }
        DiscoveryServiceAvailability Availability { get; }
        IDeviceSupervisorProvider Physical { get; }
        IDeviceSupervisorProvider Virtual { get; }
        event EventHandler<EventArgs> AvailabilityChanged;
    }

    public interface IDeviceConnectionWatcher
    {
        void DialUnconnectedGreens();
        void DialUnconnectedGreens(IEnumerable<IDeviceDiscoveredInfo> connectFrom);
    }
}
