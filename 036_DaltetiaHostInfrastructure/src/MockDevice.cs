/*
 * Stands in for a device with fixed, passive behaviour: it reports no alarms, builds an empty
 * report and has a Terminate that does nothing.
 */
using System;
using System.Text;
using Daltetia.Data;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure
{
   
    public sealed partial class MockDevice : IDevice, IVirtualDevice
    {
        /// <summary>
        /// Connection state follows IsReady, which only the internal setter changes.
        /// </summary>
        public bool IsConnected()=> IsReady;
        public IDeviceInfo DeviceInfo { get; }
        public bool IsReady { get; internal set; }
        public bool IsUnavailable { get; internal set; }
        public bool RequiresFirmwareUpdate { get; internal set; }
        public event EventHandler<EventArgs> Ready;
        public event EventHandler<EventArgs> Unavailable;
        public event EventHandler<EventArgs> Terminated;
        public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
        public event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent;

        /// <summary>
        /// Does nothing and raises no Terminated event.
        /// </summary>
        public void Terminate()
        {

        }

        public IDeviceModelLayout Layout { get; set; }

        /// <summary>
        /// Alarm severity and reason are fixed at None.
        /// </summary>
        public WorstAlarmSeverity WorstAlarmSeverity => WorstAlarmSeverity.None;

        public WorstAlarmReason WorstAlarmReason => WorstAlarmReason.None;

        /// <summary>
        /// Always returns a new, empty builder.
        /// </summary>
        public StringBuilder BuildReport()
            => new StringBuilder(string.Empty);
    }
}
