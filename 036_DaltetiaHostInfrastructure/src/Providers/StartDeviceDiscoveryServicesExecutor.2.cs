using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Events;
using Daltetia.Configuration;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Properties;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Handles starting the IDeviceSupervisorProvider objects in the component catalog
    /// </summary>
    [Export(typeof(IStartDeviceDiscoveryServicesExecutor))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    // ReSharper disable once ClassNeverInstantiated.Local
    internal sealed class StartDeviceDiscoveryServicesExecutor : IStartDeviceDiscoveryServicesExecutor
    {
        #region Fields

        private readonly SelectedFeaturesSessionObserver _observer;
        private readonly IEnumerable<Lazy<IDeviceSupervisorProvider, IDeviceSupervisorProviderMetaData>> _deviceSupervisorProviders;
        private readonly IEnumerable<Lazy<IDeviceDiscoveryService, IDeviceSupervisorProviderMetaData>> _deviceDiscoveryProviders;
        private readonly IEventAggregator _eventAggregator;
        private readonly AttachedDeviceSupervisors _supervisors;

        #endregion

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="StartDeviceDiscoveryServicesExecutor"/> class.
        /// </summary>
        [ImportingConstructor]
        public StartDeviceDiscoveryServicesExecutor(
            IEventAggregator eventAggregator, 
            AttachedDeviceSupervisors supervisors, 
            SelectedFeaturesSessionObserver observer, 
            [ImportMany]IEnumerable<Lazy<IDeviceDiscoveryService, IDeviceSupervisorProviderMetaData>> deviceDiscoveryProviders,
            [ImportMany]IEnumerable<Lazy<IDeviceSupervisorProvider, IDeviceSupervisorProviderMetaData>> deviceSupervisorProviders)
        {
            _observer = observer;
            _eventAggregator = eventAggregator;
            _supervisors = supervisors;
            _deviceDiscoveryProviders = deviceDiscoveryProviders;
            _deviceSupervisorProviders = deviceSupervisorProviders;
        }

        #endregion

        #region Methods

        private void LogWarning(string details)
        {
            // Warnings go to the log with a fixed title, so every message from this executor
            // groups under the same heading.
            _eventAggregator.GetEvent<InsertWarningEvent>().Publish(new LogInformation
                                                                    {
                                                                        Details = details,
                                                                        Title = TechnicalMessages.StartingDeviceDiscoveryServices
                                                                    });
        }

        /// <summary>
        /// Diagnostic events carry the technical detail behind the user-facing warnings published
        /// in Execute.
        /// </summary>
        private void LogDiagnostic(string details)
        {
            _eventAggregator.GetEvent<DiagnosticEvent>().Publish(new DiagnosticEventInfo
                                                                 {
                                                                     Details = details,
                                                                     Title = TechnicalMessages.StartingDeviceDiscoveryServices
                                                                 });
        }

        private void LogInfo(string details)
        {
            _eventAggregator.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                                                                 {
                                                                     Details = details,
                                                                     Title = TechnicalMessages.StartingDeviceDiscoveryServices
                                                                 });
        }

        /// <summary>
        /// Picks one virtual and one physical supervisor, starts them, hands both to the observer
        /// and then sets Availability. A slot that cannot be filled gets a dummy rather than null,
        /// so later consumers can always use the result.
        /// </summary>
        public void Execute()
        {
            #region Guard

            // no UDSNs found at all in the catalog
            if ( !_deviceDiscoveryProviders.Any() )
            {
                // With no discovery services at all the method returns early. Supervisors, the
                // observer and Availability are then never set here, so callers must not rely on
                // them after this path.
                _eventAggregator
                    .GetEvent<DeviceDiscoveryUnavailableEvent>()
                    .Publish( new WarningEventInfo
                              {
                                  Title = EndUserMessages.DeviceDiscoveryProvidersDisabledTitle,
                                  Message = EndUserMessages.DeviceDiscoveryProvidersMissingMsg
                              } );

                LogDiagnostic( TechnicalMessages.MissingDeviceDiscoveryProvidersMessage );

                return;
            }

            // Both lists are built with ToList so that each Lazy is enumerated once. Each provider
            // falls in exactly one of the two lists, based only on its IsVirtual metadata.
            var virtualProviders = _deviceSupervisorProviders.Where( i => i.Metadata.IsVirtual ).ToList();
            var physicalProviders = _deviceSupervisorProviders.Where( i => !i.Metadata.IsVirtual ).ToList();

            // This only returns early when both lists are empty. If one category is empty, Resolve
            // still runs for it and falls back to the dummy.
            if ( !virtualProviders.Any() && !physicalProviders.Any() )
            {
                //warn that no supervisors plugged in
                //no service to provide either Virtual or Physical device discovery
                _eventAggregator
                    .GetEvent<DeviceDiscoveryUnavailableEvent>()
                    .Publish( new WarningEventInfo
                              {
                                  Title = EndUserMessages.DeviceDiscoveryProvidersDisabledTitle,
                                  Message = EndUserMessages.DeviceDiscoveryProvidersMissingMsg
                              } );

                LogDiagnostic( TechnicalMessages.MissingDeviceSupervisorProvidersMessage );

                //done
                return;
            }

            #endregion

            //Rules

            //Virtual
            //  If a Virtual device discovery service is defined in the application side configuration, then resolve it if it matches a supervisor provider. 
            //  If not defined, or not able to resolve, then use dummy service
            //  If a virtual device service could not be resolved/started then warn and use dummy service
            //  If a virtual device service could not be resolved/started then disable the virtual domain

            //Physical
            //  If a Physical device discovery service is defined in the application side configuration then resolve it if it matches a supervisor provider
            //  If not defined, or not able to resolve, then use dummy service
            //  If a physical device service could not be resolved/started then warn and use dummy service
            //  If a physical device service could not be resolved/started then disable the physical domain

            _supervisors.Virtual = Resolve(
                            virtualProviders, 
                            VirtualDeviceDiscoverySection.Default.SupervisorProviderName, 
                            TechnicalMessages.String6, 
                            out bool duplicateVirtualProviderNamedDetected, 
                            out bool dummyVirtualService );

            // The physical provider is resolved after the virtual one and independently of it. A
            // failure on one side does not stop the other from starting.
            _supervisors.Physical = Resolve(
                            physicalProviders, 
                            PhysicalDeviceDiscoverySection.Default.SupervisorProviderName, 
                            TechnicalMessages.String7, 
                            out bool duplicatePhysicalProviderNamedDetected, 
                            out bool dummyPhysicalService );

            //Go on and publish observers
            _observer.Init(_supervisors);

            //Orthogonal warnings
            if ( duplicateVirtualProviderNamedDetected || duplicatePhysicalProviderNamedDetected )
            {
                // This is published in addition to any availability warning below, because a
                // duplicate name is still resolved by taking the first provider that starts.
                _eventAggregator
                    .GetEvent<ApplicationConfigurationWarningEvent>()
                        .Publish( new WarningEventInfo
                        {
                            Title = EndUserMessages.DeviceDiscoveryConfigIssueResolvedTitle,
                            Message = EndUserMessages.DeviceDiscoveryConfigIssueResolvedMsg
                        } );
            }

            //Super Risk
            if ( dummyVirtualService && dummyPhysicalService )
            {
                //super risk
                _eventAggregator
                    .GetEvent<WarningEvent>()
                    .Publish( new WarningEventInfo
                    {
                        Title = EndUserMessages.DeviceDiscoveryProvidersDisabledTitle,
                        Message = EndUserMessages.DeviceDiscoveryProvidersFailedToStartMsg
                    } );

                // Both sides are dummies here, so Availability becomes None. The checks below are
                // else-if branches, so only the most severe case is reported.
                LogDiagnostic( TechnicalMessages.DeviceDiscoveryProvidersFailedToStartMsg );

                //Indiate to everyone that no device supervisor service is available
                _supervisors.Availability = DiscoveryServiceAvailability.None;
            }
            //Partial Risk
            else if ( dummyPhysicalService )
            {
                //physical disabled
                _eventAggregator
                    .GetEvent<WarningEvent>()
                        .Publish( new WarningEventInfo
                        {
                            Title = EndUserMessages.DeviceDiscoveryFailedToStartTitle,
                            Message = EndUserMessages.PhysicalDeviceDiscoveryFailedToStartMsg
                        } );

                // Only physical discovery fell back, so Availability is Partial.
                LogDiagnostic( TechnicalMessages.PhysicalDeviceDiscoveryFailedToStartMsg );

                //Indicate to everyone that physical device discovery is not available
                _supervisors.Availability = DiscoveryServiceAvailability.Partial;
            }
            //Partial Risk
            else if ( dummyVirtualService )
            {
                //virtual disabled
                _eventAggregator
                    .GetEvent<WarningEvent>()
                        .Publish( new WarningEventInfo
                        {
                            Title = EndUserMessages.DeviceDiscoveryFailedToStartTitle,
                            Message = EndUserMessages.VirtualDeviceDiscoveryFailedToStartMsg
                        } );

                // Only virtual discovery fell back, so Availability is Partial.
                LogDiagnostic( TechnicalMessages.VirtualDeviceDiscoveryFailedToStartMsg );

                //Indicate to everyone that virtual device discovery is not available
                _supervisors.Availability = DiscoveryServiceAvailability.Partial;
            }
            else
            {
                //Indicate to everyone all device discovery services are available
                _supervisors.Availability = DiscoveryServiceAvailability.Full;
            }
        }

        /// <summary>
        /// Resolves a IDeviceSupervisorProvider provider
        /// </summary>
        /// <param name="providers">Presumed valid providers name, for instance virtual or physical. Must be at least 1 in this list</param>
        /// <param name="providerName">The resoved provider name, matching one found in the configuration</param>
        /// <param name="providerCategoryName">The provider category name, for instance "Virtual" or "Physical". For tech messages</param>
        /// <param name="duplicateNamedDetected">Did we detect more than one named match?</param>
        /// <param name="dummyService">Indicates the returned value is a dummy service.</param>
        /// <returns>A resolved provider or a dummy service</returns>
        private IDeviceSupervisorProvider Resolve(
                                        List<Lazy<IDeviceSupervisorProvider, IDeviceSupervisorProviderMetaData>> providers, 
                                        string providerName, 
                                        string providerCategoryName, 
                                        out bool duplicateNamedDetected, 
                                        out bool dummyService )
        {
            //Dummy discver does nothing
            var dummy = new Lazy<DummyDeviceSupervisorProvider>( () => new DummyDeviceSupervisorProvider( new List<IDevice>().AsReadOnly() ) );

            // The method assumes the dummy until a real provider starts. Every path that does not
            // reach a successful Start therefore reports dummyService as true.
            duplicateNamedDetected = false;
            dummyService = true;

            // Every branch below assigns result exactly once.
            IDeviceSupervisorProvider result;

            //Check if a name was defined for the application level
            if ( string.IsNullOrWhiteSpace( providerName ) )
            {
                //Indicate.
                LogWarning( string.Format( TechnicalMessages.MissingProviderNameMsg, providerCategoryName ) );

                //Use Dummy see rule above
                result = dummy.Value;
            }
            else
            {
                //Find by name
                var resolved = providers.Where( i => i.Metadata.Name == providerName ).ToList();

                //Anything ?
                if ( !resolved.Any() )
                {
                    // This lists the names that were available so the log shows why the configured
                    // name did not match. An empty or missing list of names falls back to a
                    // placeholder message.
                    var unresolved = string.Join( ",", providers.Select( i => i.Metadata.Name ) );

                    if( string.IsNullOrWhiteSpace( unresolved ) )
                    {
                        unresolved = TechnicalMessages.String5;
                    }

                    //Indicate.
                    LogInfo( string.Format( TechnicalMessages.NoMatchingSupervisorFoundMsg, providerName, unresolved ) );

                    //Use Dummy see rule above, either virtual or physical
                    result = dummy.Value;
                }
                else
                {
                    // Name matching is exact and ordinal (==), so names differing only in case or
                    // spacing count as no match.
                    duplicateNamedDetected = resolved.Count > 1;

                    if( duplicateNamedDetected )
                    {
                        LogWarning( string.Format( TechnicalMessages.MultipleSupervisorMatches, providerName ) );
                    }

                    // Providers are tried in catalog order. The first one whose Start does not
                    // throw is kept, so later duplicates are never created or started.
                    IDeviceSupervisorProvider supervisor = null;

                    //Use the first that starts of the list
                    foreach ( var item in resolved )
                    {
                        try
                        {
                            // Reading Value creates the MEF part on first access. An exception
                            // thrown while creating it, or any exception type other than
                            // DeviceSupervisorProviderException, is not caught here and goes to
                            // the caller of Execute.
                            item.Value.Start();

                            //yay
                            dummyService = false;
                            // Value is the same instance that was just started, because Lazy
                            // caches the created object.
                            supervisor = item.Value;

                            break;

                        }
                        catch( DeviceSupervisorProviderException en )
                        {
                            // The failure is logged against the concrete type, so if several
                            // providers share a name the log shows which one failed. The loop then
                            // moves on to the next match.
                            LogWarning( string.Format( TechnicalMessages.FailedToStartSupervisor, providerName, item.Value.GetType().FullName ) );

                            _eventAggregator
                                .GetEvent<InsertExceptionEvent>()
                                .Publish( new LogExceptionInfo
                                {
                                    Exception = en,
                                    Title = TechnicalMessages.String4
                                } );

                            _eventAggregator
                                .GetEvent<DiagnosticEvent>()
                                .Publish( new DiagnosticEventInfo
                                {
                                    Title = TechnicalMessages.ExceptionEventTitle,
                                    Details = en.Message
                                } );
                        }
                    }

                    //If multiple, none could be started. Return fake. Log Warning first
                    if( supervisor == null )
                    {
                        //Fake doomns all devices to get lost
                        result = dummy.Value;
                    }
                    else
                    {
                        result = supervisor;
                    }
                }
            }

            // The result is never null. A real provider is returned only after its Start
            // succeeded, otherwise the dummy is returned.
            return result;
        }

        #endregion
    }
}
