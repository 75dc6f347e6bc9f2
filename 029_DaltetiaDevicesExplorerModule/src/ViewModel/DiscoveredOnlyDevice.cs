namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    using System;

    using Daltetia.Data;
    using Daltetia.IO;

    /// <summary>
    /// Placeholder for a discovered device on the session's green list that has no connection
    /// yet: it carries the discovery info only, has no connection or layout and is never ready.
    /// </summary>
    internal sealed class DiscoveredOnlyDevice : IDiscoveredOnlyDevice
    {
        public DiscoveredOnlyDevice(IDeviceDiscoveredInfo discoveredInfo)
        {
            DeviceInfo = discoveredInfo;
        }

        public IDeviceInfo DeviceInfo { get; }

        public IConnection Connection => null;

        public IDeviceModelLayout Layout => null;

        public bool IsReady => false;

        public bool IsConnected() => false;

        public bool IsUnavailable => false;

        public bool RequiresFirmwareUpdate => false;

        public WorstAlarmSeverity WorstAlarmSeverity => WorstAlarmSeverity.None;

        public WorstAlarmReason WorstAlarmReason => WorstAlarmReason.No_Alarm;

        public event EventHandler<EventArgs> Ready;

        public event EventHandler<EventArgs> Unavailable;

        public event EventHandler<EventArgs> Terminated;

        public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;

        public event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent;

        public void Terminate()
        {
            Terminated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Never runs the action: a device that is only discovered never becomes ready.
        /// </summary>
        public void CallWhenReady(Action action)
        {
        }
    }
}
