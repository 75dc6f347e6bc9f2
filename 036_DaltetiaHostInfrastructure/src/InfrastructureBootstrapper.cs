/*
 * Shared MEF part that receives the Prism event aggregator and, when started, passes it to three
 * static helpers.
 */
using System.ComponentModel.Composition;
using Prism.Events;
using Daltetia.Host.Infrastructure.Events;

namespace Daltetia.Host.Infrastructure
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class InfrastructureBootstrapper
    {
        private readonly IEventAggregator _eva;

        [ImportingConstructor]
        public InfrastructureBootstrapper(IEventAggregator eva)
        {
            _eva = eva;
        }

        public void Start()
        {
            // SafeGuiInvoker publishes its failures through the aggregator stored here, so Start
            // must run before any of its logging paths are reached.
            SafeGuiInvoker.Init(_eva);
            SafeInvoker.Init(_eva);
            MulticastEventer.Init(_eva);
        }
    }
}
