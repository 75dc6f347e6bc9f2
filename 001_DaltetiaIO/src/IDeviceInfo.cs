using Daltetia.Branding;

namespace Daltetia.IO
{
    /// <summary>
    /// Represents an implementation of a device information
    /// strategy for basic device details.
    /// </summary>
    public interface IDeviceInfo
    {
        /// <summary>
        /// Architecture of the device.
        /// </summary>
        DeviceArchitecture Architecture { get; }

        /// <summary>
        /// Gets device handle
        /// </summary>
        uint DeviceHandle { get; }

        /// <summary>
        /// Name of the device.
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// Firmware version number. The lower-most 8 bits are the
        /// revision, the next 8 bits are the minor revision and
        /// the higher bits are the major revision. 
        /// </summary>
        int FirmwareVersion { get; }

        /// <summary>
        /// Get the number of input channels from this device.
        /// If there are no input channels, return ZERO
        /// </summary>
        int InputChannelCount { get; }

        /// <summary>
        /// device interface number (multiplication of model number)
        /// </summary>
        int InterfaceNo { get; }

        /// <summary>
        /// The device interface number reported by the device
        /// This value may be different to Interface No i.e. if the device is in Tiny mode
        /// the interface no will be different to the actual device interface number.
        /// </summary>
        int ReportedInterfaceNo { get; }

        /// <summary>
        /// Whether the device is authenticated.
        /// </summary>
        bool IsAuthenticated { get; }

        /// <summary>
        /// Check whether Dante is installed or not.
        /// </summary>
        bool IsDanteInstalled { get; }

        /// <summary>
        /// Formal model number of device.
        /// </summary>
        int ModelNo { get; }

        /// <summary>
        /// OEM id of device
        /// </summary>
        string OemBrandId { get; }

        /// <summary>
        /// The OEM name of device.
        /// </summary>
        string OemBrandName { get; }

        /// <summary>
        /// The device model name.
        /// </summary>
        string OemModelName { get; }

        /// <summary>
        /// The number of output channels from this device.
        /// If there are no output channels, return ZERO
        /// </summary>
        int OutputChannelCount { get; }
    }
}
