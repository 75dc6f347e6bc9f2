using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Events;

namespace Daltetia.Host.Infrastructure.Commands
{
    /// <summary>
    /// Triggers the publish of a request for the <see cref="TuneView"/> to bring the <see cref="IOutputDspModel"/> or
    /// <see cref="IInputChannel"/> instance used in the command's <see cref="Execute"/> call into focus.
    /// </summary>
    [Export(typeof (BringChannelIntoFocusTuneViewCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class BringChannelIntoFocusTuneViewCommand : ICommand
    {
        /// <summary>
        /// <see cref="IEventAggregator"/> instance used to publish <see
        /// cref="BringInputChannelIntoFocusInTuneViewEvent"/> or <see
        /// cref="BringOutputChannelIntoFocusInTuneViewEvent"/> events.
        /// </summary>
        private readonly IEventAggregator _eva;

        /// <summary>
        /// Shared export, so a single instance serves every import.
        /// </summary>
        [ImportingConstructor]
        public BringChannelIntoFocusTuneViewCommand(IEventAggregator eva)
        {
            _eva = eva;
        }

        /// <summary>
        /// Never raised, because CanExecute always returns true.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Input channels are checked first, so an object implementing both interfaces only
            // raises the input event. Any other parameter publishes nothing.
            if (parameter is IInputChannel inputChannel)
            {
                _eva.GetEvent<BringInputChannelIntoFocusInTuneViewEvent>()
                        .Publish(inputChannel);
            }
            else if (parameter is IOutputDspModel outputDsp)
            {
                _eva.GetEvent<BringOutputChannelIntoFocusInTuneViewEvent>()
                        .Publish(outputDsp);
            }
        }
    }
}
