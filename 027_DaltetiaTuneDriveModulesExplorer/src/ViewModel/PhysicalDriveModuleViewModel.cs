/*
 * View model for a drive module backed by a physical device. On top of the base class, it tracks
 * the device's availability and worst alarm. The constructor copies the device's current
 * availability, severity and reason, then subscribes to its disconnect, ready and worst-alarm
 * events. Availability changes go through SafeGuiInvoker.TryInvoke. Alarm updates write the cached
 * fields and raise PropertyChanged directly on the thread that raises the event. Dispose removes
 * the three subscriptions once and always forwards to the base class.
 */
using System;
using System.ComponentModel.Composition;
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Diagnostics;
using Daltetia.IO;
using Daltetia.Session;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

internal sealed class PhysicalDriveModuleViewModel : DriveModuleViewModelBase
{
    private readonly IDevice _device;
    private bool _deviceUnavailable;
    private WorstAlarmReason _worstAlarmReason;
    private WorstAlarmSeverity _worstAlarmSeverity;
    private bool _isDisposed;

    public PhysicalDriveModuleViewModel(DriveModule module, ISmoothedMetersProvider metersProvider,
        ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory, IDriveModuleSessionInfo sessionInfo,
        DriveModuleThumbnailsAnnotatorProvider thumbnailAnnotatorProvider, IEventAggregator eventAggregator,
        ExportFactory<IProtectionMeterObserversFactory> protectionMeterObserverExportFactory, ExportFactory<IAppendDeviceInfoToExceptionDataProvider> deviceInfoAppender)
        : base(module, metersProvider, filterPolicyFactory, sessionInfo, thumbnailAnnotatorProvider, eventAggregator, protectionMeterObserverExportFactory, deviceInfoAppender)
    {
        // module.SourceDevice is used without a null check, so a physical module needs a source
        // device.
        _device = module.SourceDevice;
        DeviceUnavailable = _device.IsUnavailable;
        _device.DeviceDisconnected += DeviceDisconnectedEvent;
        _device.Ready += DeviceOnlineEvent;
        _device.WorstAlarmEvent += WorstAlarmEvent;
        _worstAlarmSeverity = _device.WorstAlarmSeverity;
        _worstAlarmReason = _device.WorstAlarmReason;
    }

    /// <summary>
    /// Read-only cache that WorstAlarmEvent refreshes.
    /// </summary>
    public WorstAlarmSeverity WorstAlarmSeverity
    {
        get => _worstAlarmSeverity;
    }

    public WorstAlarmReason WorstAlarmReason
    {
        get => _worstAlarmReason;
    }

    public bool DeviceUnavailable
    {
        get => _deviceUnavailable;
        internal set => SetProperty(ref _deviceUnavailable, value);
    }

    /// <summary>
    /// Each alarm event raises change notifications for both severity and reason, even when a value
    /// is unchanged.
    /// </summary>
    private void WorstAlarmEvent(object sender, WorstAlarmEventArgs e)
    {
        _worstAlarmSeverity = e.WorstAlarmSeverity;
        RaisePropertyChanged(nameof(WorstAlarmSeverity));
        _worstAlarmReason = e.AlarmReason;
        RaisePropertyChanged(nameof(WorstAlarmReason));
    }

    private void DeviceOnlineEvent(object sender, EventArgs e) => SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = false);

    private void DeviceDisconnectedEvent(object sender, DeviceDisconnectedEventArgs e) => SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = true);

    protected override void Dispose(bool disposing)
    {
        if (!_isDisposed)
        {
            if (disposing)
            {
                _device.DeviceDisconnected -= DeviceDisconnectedEvent;
                _device.Ready -= DeviceOnlineEvent;
                _device.WorstAlarmEvent -= WorstAlarmEvent;
            }
        }
        // The flag is set, and base.Dispose is reached, on every call. Only the unsubscription
        // depends on the flag.
        _isDisposed = true;
        base.Dispose(disposing);
    }
}
