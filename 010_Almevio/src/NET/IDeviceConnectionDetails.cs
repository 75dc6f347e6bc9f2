using System;

namespace Almevio.NET
{
    /// <summary>
    /// Represents the information you need to communicate with and subscribe to parameters on a Almevio device.
    /// </summary>
    public interface IDeviceConnectionDetails : IEquatable<IDeviceConnectionDetails>
    {
        /// <summary>
        /// The address of the device you are communicating with.
        /// </summary>
        byte[] DestinationDeviceIpAddressBytes { get; set; }

        /// <summary>
        /// The address your machine uses when communicating with a Almevio device.
        /// </summary>
        byte[] DeviceIpAddressBytes { get; set; }

        /// <summary>
        /// The port to communicate through.
        /// </summary>
        int PortNumber { get; set; }

        /// <summary>
        /// The handle Almevio associates with device communication.
        /// </summary>
        int GarsanixHandle { get; set; }

        /// <summary>
        /// The version of the Almevio DDP.
        /// </summary>
        byte DdpVersion { get; set; }

        /// <summary>
        /// The integer value used to select the device definition object to load.
        /// </summary>
        int ModelNumber { get; set; }

        /// <summary>
        /// This field and the three below have no summary. They are carried as ints matching the
        /// native connection details fields of the same names.
        /// </summary>
        int FirmwareVersion { get; set; }

        /// <summary>
        /// Kept in the same position relative to its neighbours as in the native connection
        /// details.
        /// </summary>
        int GarsanixProtocolType { get; set; }

        /// <summary>
        /// Assigned like the other int fields in the native connection details.
        /// </summary>
        int InterfaceVersion { get; set; }

        /// <summary>
        /// Last of the int fields without a summary.
        /// </summary>
        int LindexType { get; set; }

        /// <summary>
        /// The hostname of the device.
        /// </summary>
        string HostName { get; set; }

        /// <summary>
        /// The NetBIOS name of the device.
        /// </summary>
        string NetBiosName { get; set; }

        /// <summary>
        /// The name given to the device within Almevio.
        /// </summary>
        string DeviceName { get; set; }

        /// <summary>
        /// The model name of the device.
        /// </summary>
        string ModelName { get; set; }

        /// <summary>
        /// Subscribes to all parameters of the given device connection details
        /// </summary>
        void Connect(IParameterCallback parameterCallback, IDisconnectCallback disconnectCallback, IHeartbeatCallback heartbeatCallback = null, int retryCount = 3);

        /// <summary>
        /// Subscribes to all parameters of the given device connection details
        /// </summary>
        void Connect(IParameterCallback parameterCallback, IDisconnectCallback disconnectCallback, ICompletionCallback completionCallback, IHeartbeatCallback heartbeatCallback = null);

        /// <summary>
        /// Disconnects from all parameters of the given device connection details
        /// </summary>
        void Disconnect();
    }
}
