/*
 * Wraps a drive module that has no device behind it. All dependencies pass unchanged to the base
 * view model, and this class adds no event subscriptions of its own.
 */
using Daltetia.Host.Infrastructure;
using Prism.Events;
using Daltetia.Session;
using Daltetia.Tune.Thumbnails;
using System.ComponentModel.Composition;
using Daltetia.IO;
using Daltetia.TuneDriveModules.Explorer.Module.Providers;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel {

    internal sealed class VirtualDriveModuleViewModel : DriveModuleViewModelBase {

        public VirtualDriveModuleViewModel(DriveModule module,
            ISmoothedMetersProvider metersProvider,
            ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory,
            IDriveModuleSessionInfo sessionInfo,
            DriveModuleThumbnailsAnnotatorProvider thumbnailAnnotatorProvider,
            IEventAggregator eventAggregator,
            ExportFactory<IProtectionMeterObserversFactory> protectionMeterObserverExportFactory
            ) : base(module, metersProvider, filterPolicyFactory, sessionInfo,thumbnailAnnotatorProvider, eventAggregator, protectionMeterObserverExportFactory) {
        }

        /// <summary>
        /// Always returns the default value of WorstAlarmSeverity, so the same property name exists
        /// here as on the physical view model, with no alarm source behind it.
        /// </summary>
        public WorstAlarmSeverity WorstAlarmSeverity => default;
    }
}
