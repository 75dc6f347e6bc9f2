/*
 * Keeps the most recently published shell view and tune sub-view by subscribing to their change
 * events on the event aggregator. Until an event is first published, the matching property holds
 * its type's default value.
 */
using System;
using System.ComponentModel.Composition;
using Prism.Events;
using Daltetia.Host.Infrastructure.Events;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class CurrentShellViewsProvider
    {

        public ShellViews Current { get; private set; }

        public TuneSubViews TuneSubView { get; private set; }


        [ImportingConstructor]
        internal CurrentShellViewsProvider(IEventAggregator eva) {

            eva
                .GetEvent<ShellViewChangedEvent>()
                    .Subscribe(v => Current = v);

            eva
                .GetEvent<TuneSubViewChangedEvent>()
                    .Subscribe(v => TuneSubView = v);
        }
    }
}
