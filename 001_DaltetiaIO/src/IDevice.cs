using System;
using Daltetia.Data;
using Daltetia.Branding;

namespace Daltetia.IO
{
    /// <summary>
    /// Represents a device.
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// Basic identity and capability details of the device.
        /// </summary>
        IDeviceInfo DeviceInfo { get; }

        /// <summary>
        /// The link used to talk to the device.
        /// </summary>
        IConnection Connection { get; }

        IDeviceModelLayout Layout { get; }

        /// <summary>
        /// Defines the readiness status of the device.
        /// </summary>
        /// <remarks>
        /// /// This signalling is provided as a means to report the operational state of a device.
        /// This information shall be used by the device client (e.g. devicemanager supervisor)
        /// to reliably and consistently confirm the device's readiness.
        /// Client can receive this content by calling the IsReady method;
        /// This method shall only be called synchronously.
        /// </remarks>
        bool IsReady { get; }

        /// <summary>
        /// A device is usally created using a RDP connection to the device offering
        /// status updates. Once this RDP connection is made, the device is created and
        /// a client application may be able to connect and use the device. However,
        /// after this, if the RDP connection is broken, the device status is not updated.
        /// This issue prevents the use of THIS property as it is now defunct.
        /// </summary>
        bool IsConnected();

        /// <summary>
        /// Defines the unavailability status of a device.
        /// </summary>
        /// <remarks>
        /// This property is provided to expose unavailability state of a device
        /// to client that is able to interpret this information and take appropriate
        /// action such as continuing to poll for the device to become ready.
        /// </remarks>
        bool IsUnavailable { get; }

        /// <summary>
        /// When true, supervisors raise FirmwareUpdateRequired for this device.
        /// </summary>
        bool RequiresFirmwareUpdate { get; }

        /// <summary>
        /// Severity and reason of the worst current alarm; WorstAlarmEvent reports changes to them.
        /// </summary>
        WorstAlarmSeverity WorstAlarmSeverity { get; }

        WorstAlarmReason WorstAlarmReason { get; }

        /// <summary>
        /// Event used to propagate device's ready status.
        /// This event is raised the first time a device's ready
        /// status transitions from false to true.
        /// </summary>
        event EventHandler<EventArgs> Ready;

        /// <summary>
        /// Raised when the device becomes unavailable, matching IsUnavailable.
        /// </summary>
        event EventHandler<EventArgs> Unavailable;

        /// <summary>
        /// Event used to request that this instance representing the device
        /// should be deleted (terminated) from memory.
        /// </summary>
        event EventHandler<EventArgs> Terminated;

        /// <summary>
        /// Raised with the disconnect reason and the device handle.
        /// </summary>
        event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;

        event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent;

        /// <summary>
        /// This method is a mechanism of terminating a device. Once a device is terminated,
        /// it will fire the Terminated event. The receiver of this event is where one will
        /// delete the device and remove all traces on the client code.
        /// </summary>
        void Terminate();

        /// <summary>
        /// Runs the action when the device becomes ready.
        /// </summary>
        void CallWhenReady(Action action);
    }
}
