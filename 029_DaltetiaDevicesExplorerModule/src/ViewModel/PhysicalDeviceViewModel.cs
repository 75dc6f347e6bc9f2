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
using Daltetia.Host.Infrastructure.Properties;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;

namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    /// <summary>
    /// The view model for a physical device.
    /// </summary>
    [Export(typeof(PhysicalDeviceViewModel)), PartCreationPolicy(CreationPolicy.NonShared)]
    [DebuggerDisplay("Physical Device: {DeviceName} [{ModelName}]  IP:{IPAddress}  PortNo:{PortNo}")]
    internal sealed class PhysicalDeviceViewModel : DeviceViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the view model.
        /// </summary>
        [ImportingConstructor]
        public PhysicalDeviceViewModel(ExportFactory<Ip4AddressLenientFormatterProvider> ipFormatter, IEventAggregator eventAggregator, Host.Infrastructure.Providers.RackLocationNameMapProvider rackLocationNameMapProvider, IRackPositionCoordinator rackPositionCoordinator, ApplicationSession applicationSession) :
            base(eventAggregator, rackLocationNameMapProvider, rackPositionCoordinator, applicationSession)
        {
            _ipFormatter = ipFormatter;
        }

        #region Properties

        /// <summary>
        /// Returns the IP address of the device, or BLANK if device is not valid.
        /// </summary>
        public string IPAddress
        {
            get
            { 
                return _ipAddress; 
            }
            private set 
            { 
                SetProperty(ref _ipAddress, value); 
            }
        }

        /// <summary>
        /// Returns the port number of the device, or 0 in device is not valid.
        /// </summary>
        public int PortNo
        {
            get 
            {
                return _portNo; 
            }
            private set 
            { 
                SetProperty(ref _portNo, value); 
            }
        }

        /// <summary>
        /// True if the device can be selected.
        /// </summary>
        public bool CanSelect
        {
            get { return _canSelect; }

            set
            {
                if (SetProperty(ref _canSelect, value))
                {
                    // LocateBrush has no backing field, so its change has to be announced whenever
                    // CanSelect changes.
                    RaisePropertyChanged("LocateBrush");
                }
            }
        }

        /// <summary>
        /// Indicates if the item should be selected/highlighted.
        /// </summary>
        public SolidColorBrush LocateBrush
        {
            get { return CanSelect ? Brushes.Green : Brushes.Transparent; }
        }
        #endregion

        /// <summary>
        /// Sets a device for the view model when the selection is made, initialisation is performed.
        /// </summary>
        public override IDevice Device
        {
            protected get { return base.Device; }

            set
            {
                base.Device = value;
                // Port is 0 when the connection is not TCP/IP. The field is written directly, so
                // no PortNo change is raised here.
                _portNo = TcpConnection()?.PortNo ?? 0;
                _worstAlarmSeverity = value.WorstAlarmSeverity;
                RaisePropertyChanged("WorstAlarmSeverity");
                _worstAlarmReason = value.WorstAlarmReason;
                RaisePropertyChanged("WorstAlarmReason");

                // The TCP connection's address wins, then the discovered local IP. If neither
                // exists, IPAddress becomes null.
                IPAddress = (TcpConnection()?.Address ?? (Device.DeviceInfo as IDeviceDiscoveredInfo)?.LocalIpAddress)?.ToString();

                value.WorstAlarmEvent += WorstAlarmEvent;
                
                // Removing before adding keeps one Ready handler even if Device is set more than
                // once.
                Device.Ready -= Device_Ready;
                Device.Ready += Device_Ready;
            }
        }

        public bool IsReady => Device.IsReady;

        /// <summary>
        /// Indicates that a device is discovered only.
        /// </summary>
        internal bool IsDiscoveredOnly
        {
            get { return Device is IDiscoveredOnlyDevice; }
        }

        /// <summary>
        /// The severity of the worst alarm of the device.
        /// </summary>
        public WorstAlarmSeverity WorstAlarmSeverity
        {
            get
            {
                return _worstAlarmSeverity;
            }
        }

        /// <summary>
        /// The reason of the worst alarm of the device.
        /// </summary>
        public WorstAlarmReason WorstAlarmReason
        {
            get { return _worstAlarmReason; }
        }
        private void Device_Ready(object sender, EventArgs e)
        {
            // SingleOrDefault throws if more than one CurrentIp entity exists. For the CIDR, only
            // the first entity is used.
            var currentIpVal = UncategorizedEntities<CurrentIp>().SingleOrDefault();
            var cidrVal = UncategorizedEntities<SubnetCidr>().FirstOrDefault();
            byte[] currentIpValValue = currentIpVal?.Value;
            int? cidr = cidrVal?.Value;
            string currentIp = string.Empty;
            using(var ipFormatter = _ipFormatter.CreateExport())
            { 
                // With no CurrentIp value this falls back to ipAddressString, which is empty when no
                // address is known at all.
                currentIp = currentIpValValue is null
                    ? ipAddressString()
                    : ipFormatter.Value.Format(currentIpValValue);
            }

            // Assigned through SafeGuiInvoker so the change notification is raised on the GUI
            // thread.
            SafeGuiInvoker.TryInvoke(() =>
            {
                IPAddress = $"{currentIp}{(cidr.HasValue ? $" /{cidr}" : String.Empty)}";
            }, true);
            
        }

        #region worst alarm event
        private void WorstAlarmEvent(object sender, WorstAlarmEventArgs e)
        {

            // Fields are updated on the raising thread and only the notifications are marshalled.
            // Logging also runs on the raising thread.
            _worstAlarmSeverity = e.WorstAlarmSeverity;
            _worstAlarmReason = e.AlarmReason;
            SafeGuiInvoker.TryInvoke(() =>
            {
                RaisePropertyChanged("WorstAlarmSeverity");
                RaisePropertyChanged("WorstAlarmReason");
                
            }, true);
            
            DeviceErrorLogger.LogWorstAlarm(Device, e.WorstAlarmSeverity.ToString(), e.AlarmReason.ToString());
        }
        #endregion

        #region Disposable implementation

        /// <summary>
        /// Override dispose to detach event handlers and any registered observable objects.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Handlers are detached only once, but base.Dispose is still called on every call.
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

        #endregion

        #region Implementation of instance methods

        /// <summary>
        /// Returns the IP as string
        /// </summary>
        /// <returns></returns>
        internal String ipAddressString()
        {
            // IP4 address always return as string format. 
            var conn = TcpConnection();
            // Prefers the displayed IPAddress, which after Ready may carry a " /cidr" suffix.
            var ipAddress = !string.IsNullOrWhiteSpace(IPAddress) ? IPAddress : conn?.Address?.ToString();

            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                // Empty rather than throwing, so Device_Ready shows a blank address for a device
                // with no known address.
                return string.Empty;
            }

            return ipAddress;
        }

        /// <summary>
        /// Returns the TCP connection of the held device.
        /// </summary>
        internal ITcpipConnection TcpConnection()
        {
            // Null when the connection is not TCP/IP or there is no connection.
            return Device.Connection as ITcpipConnection;
        }
        #endregion

        #region Private fields
        private WorstAlarmReason _worstAlarmReason;
        private WorstAlarmSeverity _worstAlarmSeverity;

        private string _ipAddress;
        private int _portNo;

        private bool _canSelect;
        private bool _isDisposed;

        readonly ExportFactory<Ip4AddressLenientFormatterProvider> _ipFormatter;
        #endregion
    }
}
