using System;

namespace Daltetia.IO
{
    /// <summary>
    /// New device event arguments
    /// </summary>
    public sealed class NewDeviceFoundEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the new device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public IDevice Device { get; }

        /// <summary>
        /// The device is stored as given; a null value is not rejected here.
        /// </summary>
        public NewDeviceFoundEventArgs(IDevice device)
        {
            Device = device;
        }
    }
}
