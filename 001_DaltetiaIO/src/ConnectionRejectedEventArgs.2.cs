using System;

namespace Daltetia.IO
{
    /// <summary>
    /// Event arguments for rejected connection events
    /// </summary>
    public sealed class ConnectionRejectedEventArgs : EventArgs
    {
        /// <summary>
        /// The device interface number
        /// </summary>
        public int DeviceInterfaceNo { get; set; }

        /// <summary>
        /// The device model number
        /// </summary>
        public int ModelNo { get; set; }

        /// <summary>
        /// The device firmware version.
        /// </summary>
        public int FirmwareVersion { get; set; }

        /// <summary>
        /// The device title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// If the rejection is due to an error, that error's
        /// details can be found in this property.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
