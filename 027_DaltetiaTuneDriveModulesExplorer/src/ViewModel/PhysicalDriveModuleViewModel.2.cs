/*
 * Extends the drive module view model with the state of the physical device behind the module:
 * whether it is unavailable, and its worst alarm severity and reason. The constructor copies the
 * current values from the device and subscribes to its disconnect, ready and alarm events. Those
 * events then update the values and raise change notifications. Dispose, when disposing is true,
 * detaches the three handlers before handing off to the base class.
 */
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.Session;
using Daltetia.Tune.Thumbnails;
using Daltetia.TuneDriveModules.Explorer.Module.Providers;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel {

    [ExcludeFromCodeCoverage]
    internal sealed class PhysicalDriveModuleViewModel : DriveModuleViewModelBase {

        private readonly IDevice _device;
        private bool _deviceUnavailable;
        private WorstAlarmReason _worstAlarmReason;
        private WorstAlarmSeverity _worstAlarmSeverity;
        private bool _isDisposed;

        public PhysicalDriveModuleViewModel(
            DriveModule module,
            ISmoothedMetersProvider metersProvider,
            ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory,
            IDriveModuleSessionInfo sessionInfo,
            DriveModuleThumbnailsAnnotatorProvider thumbnailAnnotatorProvider,
            IEventAggregator eventAggregator,
            ExportFactory<IProtectionMeterObserversFactory> protectionMeterObserverExportFactory
        ) : base(module, metersProvider, filterPolicyFactory, sessionInfo, thumbnailAnnotatorProvider, eventAggregator, protectionMeterObserverExportFactory) {
            _device = module.SourceDevice;
            // The starting value is read from the device, so the view is correct before any Ready
            // or disconnect event arrives.
            DeviceUnavailable = _device.IsUnavailable;
            _device.DeviceDisconnected += DeviceDisconnectedEvent;
            _device.Ready += DeviceOnlineEvent;
            
            _device.WorstAlarmEvent += WorstAlarmEvent;
            // Alarm severity and reason also start from the device's current values instead of
            // waiting for the first alarm event.
            _worstAlarmSeverity = _device.WorstAlarmSeverity;
            _worstAlarmReason = _device.WorstAlarmReason;
        }

        public WorstAlarmSeverity WorstAlarmSeverity => _worstAlarmSeverity;

        public WorstAlarmReason WorstAlarmReason => _worstAlarmReason;

        public bool DeviceUnavailable {
            get => _deviceUnavailable;
            internal set => SetProperty(ref _deviceUnavailable, value);
        }

        /// <summary>
        /// Each field is written before its change notification, so a listener that reads the
        /// property sees the new value.
        /// </summary>
        private void WorstAlarmEvent(object sender, WorstAlarmEventArgs e) {

            _worstAlarmSeverity = e.WorstAlarmSeverity;
            RaisePropertyChanged(nameof(WorstAlarmSeverity));

            _worstAlarmReason = e.AlarmReason;
            RaisePropertyChanged(nameof(WorstAlarmReason));
        }

        /// <summary>
        /// Ready and disconnect both set DeviceUnavailable through SafeGuiInvoker.TryInvoke rather
        /// than on the event's own thread.
        /// </summary>
        private void DeviceOnlineEvent(object sender, EventArgs e)
            => SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = false, true);

        private void DeviceDisconnectedEvent(object sender, DeviceDisconnectedEventArgs e)
            => SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = true, true);

        /// <summary>
        /// The handlers are removed once, and only when disposing is true, so the device stops
        /// calling into this view model; base.Dispose follows on every call.
        /// </summary>
        protected override void Dispose(bool disposing) {

            if (!_isDisposed) {
                if (disposing) {
                    _device.DeviceDisconnected -= DeviceDisconnectedEvent;
                    _device.Ready -= DeviceOnlineEvent;
                    _device.WorstAlarmEvent -= WorstAlarmEvent;
                }
            }

            _isDisposed = true;
            base.Dispose(disposing);
        }
    }
}
