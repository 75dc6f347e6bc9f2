/*
 * Chooses and starts one virtual and one physical device supervisor from the imported providers,
 * stores them on the shared AttachedDeviceSupervisors, and sets how much discovery is available.
 * Execute checks that discovery services and supervisor providers were imported, splits the
 * providers by their IsVirtual metadata, and lets Resolve pick each one by the name configured in
 * its discovery section. A category that cannot be resolved or started gets an empty dummy
 * supervisor. The two dummy flags decide which warnings are published and the availability level.
 */
using Prism.Events;
using Daltetia.Configuration;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Properties;
using Daltetia.IO;
using Daltetia.Session;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(IStartDeviceDiscoveryServicesExecutor))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    sealed internal class StartDeviceDiscoveryServicesExecutor : IStartDeviceDiscoveryServicesExecutor
    {
        private readonly SelectedFeaturesSessionObserver _observer;
        private readonly IEnumerable<Lazy<IDeviceSupervisorProvider, IDeviceSupervisorProviderMetaData>> _deviceSupervisorProviders;
        /// <summary>
        /// Execute only checks whether any discovery service was imported; none of these lazy
        /// values is created here.
        /// </summary>
        private readonly IEnumerable<Lazy<IDeviceDiscoveryService, IDeviceSupervisorProviderMetaData>> _deviceDiscoveryProviders;
        private readonly IEventAggregator _eventAggregator;
        private readonly AttachedDeviceSupervisors _supervisors;

        [ImportingConstructor]
        public StartDeviceDiscoveryServicesExecutor(IEventAggregator eventAggregator, AttachedDeviceSupervisors supervisors, SelectedFeaturesSessionObserver observer, [ImportMany] IEnumerable<Lazy<IDeviceDiscoveryService, IDeviceSupervisorProviderMetaData>> deviceDiscoveryProviders, [ImportMany] IEnumerable<Lazy<IDeviceSupervisorProvider, IDeviceSupervisorProviderMetaData>> deviceSupervisorProviders)
        {
            _observer = observer;
            _eventAggregator = eventAggregator;
            _supervisors = supervisors;
            _deviceDiscoveryProviders = deviceDiscoveryProviders;
            _deviceSupervisorProviders = deviceSupervisorProviders;
        }

        /// <summary>
        /// The three helpers publish to different Prism events under the same title: the warning
        /// log, the diagnostic event and the info log.
        /// </summary>
        private void LogWarning(string details) => _eventAggregator.GetEvent<InsertWarningEvent>().Publish(new LogInformation { Title = TechnicalMessages.StartingDeviceDiscoveryServices, Details = details });

        private void LogDiagnostic(string details) => _eventAggregator.GetEvent<DiagnosticEvent>().Publish(new DiagnosticEventInfo { Title = TechnicalMessages.StartingDeviceDiscoveryServices, Details = details });

        private void LogInfo(string details) => _eventAggregator.GetEvent<InsertInfoEvent>().Publish(new LogInformation { Title = TechnicalMessages.StartingDeviceDiscoveryServices, Details = details });



        public void Execute()
        {
            if (!_deviceDiscoveryProviders.Any())
            {
                _eventAggregator.GetEvent<DeviceDiscoveryUnavailableEvent>().Publish(new WarningEventInfo { Title = EndUserMessages.DeviceDiscoveryProvidersDisabledTitle, Message = EndUserMessages.DeviceDiscoveryProvidersMissingMsg });
                LogDiagnostic(TechnicalMessages.MissingDeviceDiscoveryProvidersMessage);
                return;
            }


            var virtualDeviceProviders = _deviceSupervisorProviders.Where(i => i.Metadata.IsVirtual).ToList();
            var physicalDeviceProviders = _deviceSupervisorProviders.Where(i => !i.Metadata.IsVirtual).ToList();
            // With no supervisor providers at all, users see the same warning as for missing
            // discovery services, but the diagnostic message differs.
            if (!virtualDeviceProviders.Any() && !physicalDeviceProviders.Any())
            {
                _eventAggregator.GetEvent<DeviceDiscoveryUnavailableEvent>().Publish(new WarningEventInfo { Title = EndUserMessages.DeviceDiscoveryProvidersDisabledTitle, Message = EndUserMessages.DeviceDiscoveryProvidersMissingMsg });
                LogDiagnostic(TechnicalMessages.MissingDeviceSupervisorProvidersMessage);
                return;
            }

            // The out flags report whether several providers shared the configured name and
            // whether a dummy had to be used.
            _supervisors.Virtual = Resolve(virtualDeviceProviders, VirtualDeviceDiscoverySection.Default.SupervisorProviderName, TechnicalMessages.String6, out var virtualDuplicateNamed, out var virtualUsingDummy);
            _supervisors.Physical = Resolve(physicalDeviceProviders, PhysicalDeviceDiscoverySection.Default.SupervisorProviderName, TechnicalMessages.String7, out var physicalDuplicateNamed, out var physicalUsingDummy);
            // Both supervisors are assigned before the observer is initialised with them, and this
            // happens even when both are dummies.
            _observer.Init(_supervisors);
    
            // The duplicate-name warning is published independently of the availability result
            // below.
            if (virtualDuplicateNamed || physicalDuplicateNamed)
            {
                _eventAggregator.GetEvent<ApplicationConfigurationWarningEvent>().Publish(new WarningEventInfo { Title = EndUserMessages.DeviceDiscoveryConfigIssueResolvedTitle, Message = EndUserMessages.DeviceDiscoveryConfigIssueResolvedMsg });
            }

            // Availability follows from the two dummy flags. Two dummies give None, one dummy
            // gives Partial with a warning naming the failed category, and no dummy gives Full
            // without any warning.
            if (virtualUsingDummy && physicalUsingDummy)
            {
                _eventAggregator.GetEvent<WarningEvent>().Publish(new WarningEventInfo { Title = EndUserMessages.DeviceDiscoveryProvidersDisabledTitle, Message = EndUserMessages.DeviceDiscoveryProvidersFailedToStartMsg });
                LogDiagnostic(TechnicalMessages.DeviceDiscoveryProvidersFailedToStartMsg);
                _supervisors.Availability = DiscoveryServiceAvailability.None;
            }
            else if (physicalUsingDummy)
            {
                _eventAggregator.GetEvent<WarningEvent>().Publish(new WarningEventInfo { Title = EndUserMessages.DeviceDiscoveryFailedToStartTitle, Message = EndUserMessages.PhysicalDeviceDiscoveryFailedToStartMsg });
                LogDiagnostic(TechnicalMessages.PhysicalDeviceDiscoveryFailedToStartMsg);
                _supervisors.Availability = DiscoveryServiceAvailability.Partial;
            }
            else if (virtualUsingDummy)
            {
                _eventAggregator.GetEvent<WarningEvent>().Publish(new WarningEventInfo { Title = EndUserMessages.DeviceDiscoveryFailedToStartTitle, Message = EndUserMessages.VirtualDeviceDiscoveryFailedToStartMsg });
                LogDiagnostic(TechnicalMessages.VirtualDeviceDiscoveryFailedToStartMsg);
                _supervisors.Availability = DiscoveryServiceAvailability.Partial;
            }
            else
            {
                _supervisors.Availability = DiscoveryServiceAvailability.Full;
            }
        }

        private IDeviceSupervisorProvider Resolve(List<Lazy<IDeviceSupervisorProvider, IDeviceSupervisorProviderMetaData>> providers, string providerName, string providerCategoryName, out bool duplicateNamedDetected, out bool dummyService)
        {
            // The dummy is a lazy value, so it is only constructed on a path that returns it; it
            // holds an empty read-only device list.
            var dummyIfNeededValue = new Lazy<DummyDeviceSupervisorProvider>(() => new DummyDeviceSupervisorProvider(new List<IDevice>().AsReadOnly()));
            duplicateNamedDetected = false;
            // dummyService starts true and is cleared only when a provider starts, so every early
            // return and a run of failures all report a dummy.
            dummyService = true;

            // A blank configured name skips matching entirely.
            if (string.IsNullOrWhiteSpace(providerName))
            {
                LogWarning(string.Format(TechnicalMessages.MissingProviderNameMsg, providerCategoryName));
                return dummyIfNeededValue.Value;
            }
            var found = providers.Where(i => i.Metadata.Name == providerName).ToList();
            if (!found.Any())
            {
                // The log lists the names of all providers in this category separated by commas,
                // or a fixed message when that list is blank.
                var available = string.Join(",", providers.Select(i => i.Metadata.Name));
                if (string.IsNullOrWhiteSpace(available)) available = TechnicalMessages.String5;
                LogInfo(string.Format(TechnicalMessages.NoMatchingSupervisorFoundMsg, providerName, available));
                return dummyIfNeededValue.Value;
            }

            // Several providers may share a name; this only causes a warning, and each of them is
            // tried in order below.
            duplicateNamedDetected = found.Count > 1;
            if (duplicateNamedDetected) LogWarning(string.Format(TechnicalMessages.MultipleSupervisorMatches, providerName));

            foreach (var i in found)
            {
                try
                {
                    // Reading Value creates the provider on first access; the first match whose
                    // Start succeeds is returned, and later matches are not touched here.
                    i.Value.Start();
                    dummyService = false;
                    return i.Value;
                }
                catch (DeviceSupervisorProviderException ex)
                {
                    LogWarning(string.Format(TechnicalMessages.FailedToStartSupervisor, providerName, i.Value.GetType().FullName));
                    _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Exception = ex, Title = TechnicalMessages.String4 });
                    _eventAggregator.GetEvent<DiagnosticEvent>().Publish(new DiagnosticEventInfo { Title = TechnicalMessages.ExceptionEventTitle, Details = ex.Message });
                }
            }
            // Reached when every matching provider failed to start.
            return dummyIfNeededValue.Value;
        }
    }
}
