using System;
using System.Collections.Generic;

namespace Daltetia.IO
{
    /// <summary>
    /// Specifies the members a device manager supervisor service should implement.
    /// </summary>
    public interface IDeviceSupervisorProvider
    {
        /// <summary>
        /// Raised when a completely new device (e.g. one which has never been accessed previously)
        /// is found.
        /// </summary>
        event EventHandler<NewDeviceFoundEventArgs> NewDeviceFound;

        /// <summary>
        /// Raised when a fallback device found is found.
        /// </summary>
        event EventHandler<NewFallbackDeviceFoundEventArgs> NewFallbackDeviceFound;

        /// <summary>
        /// Raised to ask that a device instance be terminated.
        /// </summary>
        event EventHandler<TerminateDeviceEventArgs> TerminateDevice;

        /// <summary>
        /// Raised when the device rejects connection requests because the
        /// discovered instance of the device does not meet the requesting
        /// applications needs.
        /// </summary>
        event EventHandler<ConnectionRejectedEventArgs> ConnectionRejected;

        /// <summary>
        /// Raised when a found device needs a firmware update.
        /// </summary>
        event EventHandler<FirmwareUpdateRequiredEventArgs> FirmwareUpdateRequired;

        /// <summary>
        /// Returns a copy of all devices.
        /// </summary>
        /// <remarks>
        /// This method is represented as a property because properties shouldn't
        /// have side-effects. This behaviour is contrary to this, however, it
        /// is convenient to do things this way :-)
        /// </remarks>
        List<IDevice> DevicesCopy { get; }

        /// <summary>
        /// Terminates a device and removes from internal list.
        /// </summary>
        void Terminate(uint deviceHandle);

        /// <summary>
        /// Start and Stop control the supervisor's work.
        /// </summary>
        void Start();

        void Stop();

        /// <summary>
        /// This flag is true when one or more devices are working.
        /// </summary>
        bool AnyDevices { get; }
    }
}
