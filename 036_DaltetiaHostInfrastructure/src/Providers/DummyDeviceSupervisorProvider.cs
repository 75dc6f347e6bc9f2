/*
 * A device supervisor that does nothing. Start, Stop and Terminate are empty, none of its events
 * is ever raised, and its device list is built from the list given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers
{
    internal sealed class DummyDeviceSupervisorProvider : IDeviceSupervisorProvider
    {
        public List<IDevice> DevicesCopy { get; }

        public Boolean AnyDevices => DevicesCopy.Any();

#pragma warning disable 67

        public event EventHandler<NewDeviceFoundEventArgs> NewDeviceFound;

        public event EventHandler<NewFallbackDeviceFoundEventArgs> NewFallbackDeviceFound;

        public event EventHandler<TerminateDeviceEventArgs> TerminateDevice;

        public event EventHandler<ConnectionRejectedEventArgs> ConnectionRejected;

        public event EventHandler<FirmwareUpdateRequiredEventArgs> FirmwareUpdateRequired;
#pragma warning restore 67

        /// <summary>
        /// ToList builds a new List, so later changes to the argument are not seen through
        /// DevicesCopy.
        /// </summary>
        internal DummyDeviceSupervisorProvider(IReadOnlyList<IDevice> emptyList)
        {
            DevicesCopy = emptyList.ToList();
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Terminate(UInt32 deviceHandle)
        {
        }
    }
}
