/*
 * Contract for a connected device. It covers the device's info, connection and model layout;
 * readiness, availability and connection state; the worst-alarm summary; and the firmware-update
 * flag. It also declares events for ready, unavailable, terminated, disconnect and alarm changes,
 * plus Terminate and a way to run an action when ready.
 */
using System;
using Daltetia.Branding;
using Daltetia.Data;

namespace Daltetia.IO
{
    public interface IDevice 
    {
        IDeviceInfo DeviceInfo { get; }

        IConnection Connection { get; }

        bool IsReady { get; }

        bool IsConnected();

        bool IsUnavailable { get; }

        bool RequiresFirmwareUpdate { get; }

        WorstAlarmSeverity WorstAlarmSeverity { get; }

        WorstAlarmReason WorstAlarmReason { get; }

        event EventHandler<EventArgs> Ready;

        event EventHandler<EventArgs> Unavailable;

        event EventHandler<EventArgs> Terminated;

        event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;

        event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent;

        void Terminate();

        void CallWhenReady(Action action);

        IDeviceModelLayout Layout { get; }
    }
}
