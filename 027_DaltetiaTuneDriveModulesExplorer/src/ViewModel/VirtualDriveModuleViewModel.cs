/*
 * View model for a virtual drive module. It passes every dependency unchanged to the base class,
 * hooks no device events, and so needs no Dispose override of its own.
 */
using System.ComponentModel.Composition;
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Diagnostics;
using Daltetia.IO;
using Daltetia.Session;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

internal sealed class VirtualDriveModuleViewModel : DriveModuleViewModelBase
{
    /// <summary>
    /// A virtual module has no device to report alarms, so severity is always None.
    /// </summary>
    public WorstAlarmSeverity WorstAlarmSeverity => WorstAlarmSeverity.None;

    public VirtualDriveModuleViewModel(DriveModule module, ISmoothedMetersProvider metersProvider,
        ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory, IDriveModuleSessionInfo sessionInfo,
        DriveModuleThumbnailsAnnotatorProvider thumbnailAnnotatorProvider, IEventAggregator eventAggregator,
        ExportFactory<IProtectionMeterObserversFactory> protectionMeterObserverExportFactory, ExportFactory<IAppendDeviceInfoToExceptionDataProvider> deviceInfoAppender)
        : base(module, metersProvider, filterPolicyFactory, sessionInfo, thumbnailAnnotatorProvider, eventAggregator, protectionMeterObserverExportFactory, deviceInfoAppender)
    {
    }
}
