/*
 * Shared holder for the virtual and physical device supervisor providers and the discovery service
 * availability, which starts as Starting and notifies listeners on each real change.
 */
using System;
using System.ComponentModel.Composition;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure
{
    [Export(typeof (AttachedDeviceSupervisors))]
    [Export(typeof (IAttachedDeviceSupervisors))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class AttachedDeviceSupervisors : IAttachedDeviceSupervisors
    {
        private DiscoveryServiceAvailability _availability;

        public AttachedDeviceSupervisors()
        {
            _availability = DiscoveryServiceAvailability.Starting;
        }

        public IDeviceSupervisorProvider Virtual { get; internal set; }

        public IDeviceSupervisorProvider Physical { get; internal set; }

        /// <summary>
        /// A missing provider counts as having no devices, so the result is true only when at least
        /// one assigned provider reports devices.
        /// </summary>
        public bool AnyDevices => (Virtual?.AnyDevices ?? false) || Physical?.AnyDevices == true;

        public DiscoveryServiceAvailability Availability
        {
            get => _availability;
            internal set
            {
                // Setting the current value again returns here, so AvailabilityChanged fires only
                // on real transitions.
                if (_availability == value)
                    return;

                _availability = value;

                SafeGuiInvoker.TryInvoke(() => { AvailabilityChanged?.Invoke(this, EventArgs.Empty); },
                    true);
            }
        }

        public event EventHandler<EventArgs> AvailabilityChanged;
    }
}
