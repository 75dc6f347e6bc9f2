/*
 * Two view models for devices read from a session file, both built on
 * SessionFileDeviceViewModelBase. When the physical one is given a Device, it first lets the base
 * class attach to the device, then copies the port and worst alarm state and subscribes to the
 * device's alarm and Ready events. On Ready it builds the displayed address from the layout's
 * CurrentIp and SubnetCidr entities. Alarm changes are stored in fields and announced explicitly
 * through SafeGuiInvoker. The virtual one flags itself as virtual and reports a fixed alarm
 * severity and availability.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;

namespace Daltetia.Cataloguing.ViewModel
{
    [Export(typeof(PhysicalSessionFileDeviceViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [DebuggerDisplay("Physical Device: {DeviceName} [{ModelName}]  IP:{IPAddress}  PortNo:{PortNo}")]
    sealed class PhysicalSessionFileDeviceViewModel : SessionFileDeviceViewModelBase
    {
        /// <summary>
        /// The alarm fields have no setters, so only WorstAlarmEvent raises change notifications
        /// for them; the values copied in the Device setter are not announced.
        /// </summary>
        private WorstAlarmReason            _worstAlarmReason;
        private WorstAlarmSeverity          _worstAlarmSeverity;
        private string                      _ipAddress;
        private int                         _portNo;

        [ImportingConstructor]
        public PhysicalSessionFileDeviceViewModel(IDeviceSessionProvider deviceSessionProvider,
                                                  IEventAggregator eventAggregator,
                                                  IRackPositionCoordinator rackPositionCoordinator) :
            base(deviceSessionProvider, eventAggregator, rackPositionCoordinator)
        {

        }

        #region Public Properties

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

        public WorstAlarmSeverity WorstAlarmSeverity
        {
            get => _worstAlarmSeverity;
        }

        public WorstAlarmReason WorstAlarmReason
        {
            get => _worstAlarmReason;
        }


        /// <summary>
        /// Gets or sets the device.  Setting the device will start the device connection.
        /// </summary>
        override public IDevice Device
        {
            get => base.Device;
            // The base setter runs first because it swaps handlers and entities and stores the
            // device that the following lines read.
            set
            {
                base.Device                         = value;

                var connection                      = base.Device.Connection as ITcpipConnection;

                // Written to the field, so no PortNo notification is raised; a connection that is
                // not TCP/IP gives 0.
                _portNo                             = connection?.PortNo ?? 0;
                _worstAlarmSeverity                 = value.WorstAlarmSeverity;
                _worstAlarmReason                   = value.WorstAlarmReason;
                value.WorstAlarmEvent               += WorstAlarmEvent;
                // The base class also handles Ready to set State; this second handler fills
                // IPAddress.
                base.Device.Ready                   += Device_Ready;
            }
        }

        private void Device_Ready(object sender, System.EventArgs e)
        {
            // SingleOrDefault throws if the layout holds more than one CurrentIp entity, while
            // only the first SubnetCidr entity is used.
            var currentIpEntity = Device.Layout.UncategorizedEntities.OfType<CurrentIp>().SingleOrDefault();
            var subnetCidrEntity = Device.Layout.UncategorizedEntities.OfType<SubnetCidr>().FirstOrDefault();
            byte[] currentIpBytes = currentIpEntity?.Value;
            int? cidr = subnetCidrEntity?.Value;
            // With no CurrentIp entity the address falls back to the TCP/IP connection, and is
            // empty if the connection is another type.
            string currentIp = currentIpBytes == null
                ? (Device.Connection as ITcpipConnection)?.Address.ToString()
                : new System.Net.IPAddress(currentIpBytes).ToString();

            SafeGuiInvoker.TryInvoke(() =>
            {
                IPAddress = cidr.HasValue
                    ? $"{currentIp} /{cidr}"
                    : currentIp ?? "";
            });
        }

        /// <summary>
        /// Stores the new values before raising both notifications, so bindings read the updated
        /// severity and reason.
        /// </summary>
        private void WorstAlarmEvent(object sender, WorstAlarmEventArgs e)
        {
            _worstAlarmSeverity = e.WorstAlarmSeverity;
            _worstAlarmReason   = e.AlarmReason;
            SafeGuiInvoker.TryInvoke(() =>
            {
                RaisePropertyChanged("WorstAlarmSeverity");
                RaisePropertyChanged("WorstAlarmReason");
            });
        }

        #endregion
        protected override void Dispose(bool disposing)
        {
            // Removes the two handlers added in the Device setter before the base class removes
            // its own.
            if (disposing && Device != null)
            {
                Device.WorstAlarmEvent -= WorstAlarmEvent;
                Device.Ready -= Device_Ready;
            }
            base.Dispose(disposing);
        }
    }

    [DebuggerDisplay("Virtual Device: {DeviceName} [{ModelName}]")]
    sealed class VirtualSessionFileDeviceViewModel : SessionFileDeviceViewModelBase
    {
        /// <summary>
        /// A virtual device reports no alarm and is never unavailable; both values are constant.
        /// </summary>
        public WorstAlarmSeverity WorstAlarmSeverity => WorstAlarmSeverity.None;

        public bool IsUnavailable => false;
        [ImportingConstructor]
        public VirtualSessionFileDeviceViewModel(IDeviceSessionProvider deviceSessionProvider,
                                                 IEventAggregator eva,
                                                 IRackPositionCoordinator rackPositionCoordinator) :
            base(deviceSessionProvider, eva, rackPositionCoordinator)
        {
            // IsVirtual has an internal setter in the base class, so it is set here so bindings
            // can distinguish virtual devices.
            IsVirtual = true;
        }
    }

}
