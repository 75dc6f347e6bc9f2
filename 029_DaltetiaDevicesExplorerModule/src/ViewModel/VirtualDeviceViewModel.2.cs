/*
 * Stands in the explorer for a virtual device that reports no alarm and is never unavailable. It
 * adds public access to the device and a way to terminate it.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;

namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    [DebuggerDisplay("Virtual Device: {DeviceName} [{ModelName}]")]
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class VirtualDeviceViewModel : DeviceViewModelBase
    {
        public WorstAlarmSeverity WorstAlarmSeverity => WorstAlarmSeverity.None;

        /// <summary>
        /// Unlike the physical view model, the getter here is public.
        /// </summary>
        public IDevice Device { get => base.Device; set => base.Device = value; }

        public bool IsUnavailable => false;

        [ImportingConstructor]
        public VirtualDeviceViewModel(
            IEventAggregator eventAggregator,
            RackLocationNameMapProvider rackLocationNameMapProvider,
            IRackPositionCoordinator rackPositionCoordinator,
            ApplicationSession applicationSession)
            : base(eventAggregator, rackLocationNameMapProvider, rackPositionCoordinator, applicationSession)
        { }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Forwards to IDevice.Terminate, so Device must be assigned first.
        /// </summary>
        internal void TerminateDevice()
        {
            Device.Terminate();
        }
    }
}
