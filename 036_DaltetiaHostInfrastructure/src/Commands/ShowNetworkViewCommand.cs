/*
 * Publishes ShowNetworkViewRequestedEvent, which carries no payload, through Prism's event
 * aggregator each time it runs; MEF shares one instance, and the command is always executable.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Prism.Events;
using Daltetia.Host.Infrastructure.Events;

namespace Daltetia.Host.Infrastructure.Commands
{
    /// <summary>
    /// Triggers the show network setup view command for the host ribbon.
    /// </summary>
    [Export(typeof(ShowNetworkViewCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ShowNetworkViewCommand : ICommand
    {
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The empty delegate means raising this event never finds it null, though nothing here
        /// raises it because CanExecute never changes.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate
        {
        };

        [ImportingConstructor]
        internal ShowNetworkViewCommand(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            // The parameter is ignored.
            _eventAggregator.GetEvent<ShowNetworkViewRequestedEvent>()
                            .Publish();
        }
    }
}
