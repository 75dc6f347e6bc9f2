/*
 * Event data for a rejected connection: the device's interface, model and firmware numbers, a
 * title, and an exception if one was set.
 */
using System;

namespace Daltetia.IO
{
    public sealed class ConnectionRejectedEventArgs : EventArgs
    {
        public int DeviceInterfaceNo { get; set; }
        public int ModelNo { get; set; }
        public int FirmwareVersion { get; set; }
        public string Title { get; set; }
        public Exception Exception { get; set; }
    }
}
