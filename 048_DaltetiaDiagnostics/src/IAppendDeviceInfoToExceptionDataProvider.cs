namespace Daltetia.Diagnostics
{
    using System;

    using Daltetia.IO;

    /// <summary>
    /// Adds details of a device to an exception's data. The key prefix defaults to "device", which
    /// keeps these entries apart from other data added to the same exception.
    /// </summary>
    public interface IAppendDeviceInfoToExceptionDataProvider
    {
        /// <summary>
        /// Try to append device info to exception data.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="exception">The Exception.</param>
        /// <param name="dataKeyPrefix">The data key prefix.</param>
        void Append(IDevice device, Exception exception, string dataKeyPrefix = "device");
        /// <summary>
        /// Try to append device info to exception data.
        /// </summary>
        /// <param name="deviceInfo">The device information.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="dataKeyPrefix">The data key prefix.</param>
        void Append(IDeviceInfo deviceInfo, Exception exception, string dataKeyPrefix = "device");
    }
}
