/*
 * Presents one physical device in the explorer, with its address, port and worst alarm state.
 * Assigning Device copies these values from the device and its TCP/IP connection, then subscribes
 * to the device's alarm and ready events. That assignment must come first, since most members read
 * Device. When the device reports ready, the shown address is rebuilt from the current IP and
 * subnet entities. Alarm events refresh the alarm fields, notify bindings and log the alarm, and
 * Dispose removes both handlers.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows.Media;
using CountlyAnalytics;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;

namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    [Export(typeof(PhysicalDeviceViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [DebuggerDisplay("Physical Device: {DeviceName} [{ModelName}]  IP:{IPAddress}  PortNo:{PortNo}")]
    internal sealed class PhysicalDeviceViewModel : DeviceViewModelBase
    {
        private WorstAlarmReason _worstAlarmReason;
        private WorstAlarmSeverity _worstAlarmSeverity;
        private string _ipAddress;
        private int _portNo;
        private bool _canSelect;
        private bool _isDisposed;
        /// <summary>
        /// Factory for a lenient IPv4 formatter; Device_Ready creates one per call and disposes it
        /// afterward.
        /// </summary>
        private readonly ExportFactory<Ip4AddressLenientFormatterProvider> _ipFormatter;

        [ImportingConstructor]
        public PhysicalDeviceViewModel(
            ExportFactory<Ip4AddressLenientFormatterProvider> ipFormatter,
            IEventAggregator eventAggregator,
            RackLocationNameMapProvider rackLocationNameMapProvider,
            IRackPositionCoordinator rackPositionCoordinator,
            ApplicationSession applicationSession)
            : base(eventAggregator, rackLocationNameMapProvider, rackPositionCoordinator, applicationSession)
        {
            _ipFormatter = ipFormatter;
        }

        public string IPAddress
        {
            get => _ipAddress;
            private set => SetProperty(ref _ipAddress, value);
        }

        public int PortNo
        {
            get => _portNo;
            private set => SetProperty(ref _portNo, value);
        }

        public bool CanSelect
        {
            get => _canSelect;
            set
            {
                // LocateBrush depends on CanSelect, so it is announced only when the value really
                // changed.
                if (SetProperty(ref _canSelect, value)) RaisePropertyChanged(nameof(LocateBrush));
            }
        }

        public SolidColorBrush LocateBrush => CanSelect ? Brushes.Green : Brushes.Transparent;

        public WorstAlarmSeverity WorstAlarmSeverity => _worstAlarmSeverity;

        public WorstAlarmReason WorstAlarmReason => _worstAlarmReason;

        public override IDevice Device
        {
            protected get => base.Device;
            set
            {
                base.Device = value;

                // Port falls back to 0 when the device has no TCP/IP connection.
                _portNo = TcpConnection()?.PortNo ?? 0;

                _worstAlarmSeverity = value.WorstAlarmSeverity;
                RaisePropertyChanged(nameof(WorstAlarmSeverity));

                _worstAlarmReason = value.WorstAlarmReason;
                RaisePropertyChanged(nameof(WorstAlarmReason));

                // Prefers the connection address and falls back to the discovered local address;
                // stays null when neither exists.
                IPAddress = TcpConnection()?.Address?.ToString() ?? (Device.DeviceInfo as IDeviceDiscoveredInfo)?.LocalIpAddress?.ToString();
                value.WorstAlarmEvent += WorstAlarmEvent;

                // Removing the handler first keeps a repeated assignment from adding Ready twice.
                Device.Ready -= Device_Ready;
                Device.Ready += Device_Ready;
            }
        }

        public bool IsReady => Device.IsReady;

        void Device_Ready(object sender, EventArgs e)
        {
            // SingleOrDefault expects at most one current IP entity, while the subnet takes the
            // first of any number.
            var currentIpValue = UncategorizedEntities<CurrentIp>().SingleOrDefault()?.Value;
            var currentSubnetValue = UncategorizedEntities<SubnetCidr>().FirstOrDefault()?.Value;

            string currentIp = string.Empty;
            using (var ipFormatter = _ipFormatter.CreateExport())
            {
                // Without a current IP entity this falls back to ipAddressString, which is empty
                // when no address is known.
                currentIp = currentIpValue == null ? ipAddressString() : ipFormatter.Value.Format(currentIpValue);
            }

            SafeGuiInvoker.TryInvoke(() => { IPAddress = currentSubnetValue == null ? $"{currentIp}" : $"{currentIp} /{currentSubnetValue}"; });
        }

        private void WorstAlarmEvent(object sender, WorstAlarmEventArgs e)
        {
            // The fields change on the raising thread, while the property notifications go through
            // SafeGuiInvoker; the alarm is logged either way.
            _worstAlarmSeverity = e.WorstAlarmSeverity;
            _worstAlarmReason = e.AlarmReason;
            SafeGuiInvoker.TryInvoke(() =>
            {
                RaisePropertyChanged(nameof(WorstAlarmSeverity));
                RaisePropertyChanged(nameof(WorstAlarmReason));
            });
            DeviceErrorLogger.LogWorstAlarm(Device, e.WorstAlarmSeverity.ToString(), e.AlarmReason.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            // The flag limits unsubscribing to the first call, while base.Dispose runs on every
            // call.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    Device.WorstAlarmEvent -= WorstAlarmEvent;
                    Device.Ready -= Device_Ready;
                }

                _isDisposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the shown address, which may carry a " /prefix" suffix, or the connection
        /// address; empty if neither is set.
        /// </summary>
        internal string ipAddressString()
        {
            var ipAddress = !string.IsNullOrWhiteSpace(IPAddress)
                ? IPAddress
                : TcpConnection()?.Address?.ToString();
            // Whitespace-only addresses count as missing; DeviceComparer parses whatever this
            // returns.
            if (string.IsNullOrWhiteSpace(ipAddress))
                return string.Empty;

            return ipAddress;
        }

        /// <summary>
        /// Null for a non-TCP/IP connection, which callers absorb with null-conditional access.
        /// </summary>
        internal ITcpipConnection TcpConnection() =>
            Device.Connection as ITcpipConnection;
    }
}
