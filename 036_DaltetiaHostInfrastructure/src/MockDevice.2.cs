namespace Daltetia.Host.Infrastructure
{
    using System;
    using System.Text;

    using Daltetia.Data;
    using Daltetia.IO;

    /// <summary>A Mock/Shell implemenation of <see cref="IDevice" /> and <see cref="IVirtualDevice" />.</summary>
    public sealed class MockDevice : IDevice, IVirtualDevice
    {
        /// <summary>
        ///     Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <returns><c>true</c> if this instance is connected; otherwise, <c>false</c>.</returns>
        public bool IsConnected() => this.IsReady;

        /// <summary>Gets the device information.</summary>
        /// <value>The device information.</value>
        public IDeviceInfo DeviceInfo { get; }

        /// <summary>Gets a value indicating whether this instance is ready.</summary>
        /// <value><c>true</c> if this instance is ready; otherwise, <c>false</c>.</value>
        public bool IsReady { get; internal set; }

        /// <summary>Gets a value indicating whether this instance is unavailable.</summary>
        /// <value><c>true</c> if this instance is unavailable; otherwise, <c>false</c>.</value>
        public bool IsUnavailable { get; internal set; }

        /// <summary>Gets a value indicating whether [requires firmware update].</summary>
        /// <value><c>true</c> if [requires firmware update]; otherwise, <c>false</c>.</value>
        public bool RequiresFirmwareUpdate { get; internal set; }

        /// <summary>Occurs when [ready].</summary>
        public event EventHandler<EventArgs> Ready;

        /// <summary>Occurs when [unavailable].</summary>
        public event EventHandler<EventArgs> Unavailable;

        /// <summary>Occurs when [terminated].</summary>
        public event EventHandler<EventArgs> Terminated;

        /// <summary>Occurs when [device disconnected].</summary>
        public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;

        /// <summary>Occurs when [worst alarm event].</summary>
        public event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent;

        /// <summary>Terminates this instance.</summary>
        public void Terminate()
        {
            // Do nothing.
        }

        /// <summary>Gets Top level node describing the hardware layout of the device (and all it's channels).</summary>
        public IDeviceModelLayout Layout { get; set; }

        /// <summary>Gets the device identifier.</summary>
        /// <value>The device identifier.</value>
        /// <exception cref="NotSupportedException">Property not available on mock devices.</exception>
        public Guid DeviceId => throw new NotSupportedException();

        /// <summary>Gets the connection. This returns an IConnection which may be further cast (up or down) as needed.</summary>
        /// <exception cref="NotSupportedException">Property not available on mock devices.</exception>
        public IConnection Connection => throw new NotSupportedException();

        /// <summary>Gets the worst alarm severity currently communicated by the device.</summary>
        /// <value>The worst alarm severity.</value>
        public WorstAlarmSeverity WorstAlarmSeverity => WorstAlarmSeverity.None;

        /// <summary>Gets the worst alarm reason currently communicated by the device.</summary>
        /// <value>The worst alarm reason.</value>
        public WorstAlarmReason WorstAlarmReason => WorstAlarmReason.No_Alarm;

        /// <summary>Builds the report.</summary>
        /// <returns>A report of device health</returns>
        public StringBuilder BuildReport() => new StringBuilder(string.Empty);

        /// <summary>Does something when ready. This may be immediately or on the "Ready" event.</summary>
        /// <param name="value">The value to callback when ready.</param>
        /// <exception cref="NotSupportedException">Method is not available on the mock device.</exception>
        public void CallWhenReady(Action value)
        {
            // Throws rather than running the callback, even when IsReady is true.
            throw new NotSupportedException();
        }
    }
}
