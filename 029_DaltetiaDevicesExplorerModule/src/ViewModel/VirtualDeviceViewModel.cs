using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;

namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    /// <summary>
    /// The view model for a virtual device.
    /// </summary>
    [DebuggerDisplay("Virtual Device: {DeviceName} [{ModelName}]")]
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class VirtualDeviceViewModel : DeviceViewModelBase
    {
        /// <summary>
        /// Virtual devices always report Ok.
        /// </summary>
        public WorstAlarmSeverity WorstAlarmSeverity
        {
            get { return WorstAlarmSeverity.Ok; }
        }

        /// <summary>
        /// Both the public getter and setter forward to the base Device.
        /// </summary>
        public IDevice Device
        {
            get => base.Device; 
            set => base.Device = value;
        }

        /// <summary>
        /// A virtual device is never reported unavailable.
        /// </summary>
        public bool IsUnavailable => false;

        /// <summary>
        /// Initializes a new instance of the view model.
        /// </summary>
        [ImportingConstructor]
        public VirtualDeviceViewModel(IEventAggregator eventAggregator, RackLocationNameMapProvider rackLocationNameMapProvider, IRackPositionCoordinator rackPositionCoordinator, ApplicationSession applicationSession) :
            base(eventAggregator, rackLocationNameMapProvider, rackPositionCoordinator, applicationSession)
        {

        }

        /// <summary>
        /// Override dispose to detach event handlers and any registered observable objects.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            // Nothing of its own to release; only the base cleanup runs.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Terminates the device.
        /// </summary>
        internal void TerminateDevice()
        {
            // Device must be set first, or this throws NullReferenceException.
            Device.Terminate();
        }
    }
}
