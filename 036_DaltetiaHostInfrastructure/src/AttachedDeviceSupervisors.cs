using System;
using System.ComponentModel.Composition;
using Daltetia.Data;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Exported as both the class and the interface with Shared policy, so both imports resolve to
    /// one instance per container.
    /// </summary>
    [Export(typeof(AttachedDeviceSupervisors))]
    [Export(typeof(IAttachedDeviceSupervisors))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class AttachedDeviceSupervisors : IAttachedDeviceSupervisors
    {
        // Starts as Starting until changed through the Availability setter.
        DiscoveryServiceAvailability _availability;

        public AttachedDeviceSupervisors()
        {
            // Assigned to the backing field directly so construction raises no AvailabilityChanged.
            _availability = DiscoveryServiceAvailability.Starting;
        }

        public IDeviceSupervisorProvider Virtual { get; internal set; }
        public IDeviceSupervisorProvider Physical { get; internal set; }

        /// <summary>
        /// True when either provider reports devices; a provider that is not set counts as having
        /// none.
        /// </summary>
        public bool AnyDevices => Virtual?.AnyDevices == true || Physical?.AnyDevices == true;

        /// <summary>
        /// Availability of device supervision. Changes raise <see cref="AvailabilityChanged"/>
        /// through <see cref="SafeGuiInvoker"/>.
        /// </summary>
        public DiscoveryServiceAvailability Availability
        {
            get => _availability;
            internal set
            {
                // Equal values return early, so AvailabilityChanged fires only on a real change.
                if (_availability == value)
                    return;
                _availability = value;
                // Passive change notification only: no provider start, no device access.
                SafeGuiInvoker.TryInvoke(() => this.AvailabilityChanged?.Invoke(this, EventArgs.Empty), true);
            }
        }
        public event EventHandler<EventArgs> AvailabilityChanged;
    }
}
