using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Daltetia.IO
{
    /// <summary>
    /// A device discovery service discovers available devices and provides information
    /// about each discovered device.
    /// </summary>
    public interface IDeviceDiscoveryService
    {
        /// <summary>
        /// Starts the discovery service.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the discovery service.
        /// </summary>
        void Stop();

        /// <summary>
        /// Allows requests for a connection to a device.
        /// </summary>
        /// <returns>A dictionary with a connection outcome for each supplied device as they are submitted.</returns>
        Task<Dictionary<IDeviceInfo, bool>> RequestConnection(IEnumerable<IDeviceInfo> devicesToConnect);

        /// <summary>
        /// Closes (disposes) the device connection.
        /// </summary>
        /// <param name="deviceHandle">the handle of the device to close</param>
        void Close(uint deviceHandle);

        /// <summary>
        /// Returns a read-only copy of all found devices.
        /// </summary>
        ReadOnlyCollection<IDeviceDiscoveredInfo> DiscoveredDevices();

        /// <summary>
        /// The requesting device has been found. The IDeviceDiscoveredInfo
        /// interface imbues the details about the device. Using this info, the
        /// requester, calls RequestConnection to establish a connection to the
        /// device.
        /// </summary>
        event EventHandler<IDeviceDiscoveredInfo> DeviceFound;

        /// <summary>
        /// Raised when a device that was found earlier is no longer seen.
        /// </summary>
        event EventHandler<IDeviceDiscoveredInfo> DeviceLost;

        /// <summary>
        /// Called when the device connection has been established. At this point,
        /// in the requesting code, a device communication instance
        /// is created and passed into the Physical Driver facade constructor. From
        /// here, the device is configured ready for use.
        /// </summary>
        event EventHandler<DeviceConnectedEventArgs> DeviceConnected;

        /// <summary>
        /// Started and Stopped follow the service's run state, which IsRunning also reports.
        /// </summary>
        event EventHandler Started;

        event EventHandler Stopped;

        /// <summary>
        /// Gets a value indicating whether this <see cref="IDeviceDiscoveryService"/> is running.
        /// </summary>
        bool IsRunning { get; }
    }
}
