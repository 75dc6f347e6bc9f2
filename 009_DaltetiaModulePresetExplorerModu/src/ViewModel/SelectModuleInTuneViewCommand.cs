/*
 * Asks the tune view to focus a channel by publishing an event through the Prism event aggregator.
 * An InputDspViewModel publishes its module's input, an OutputDspViewModel publishes its Subject,
 * and any other parameter does nothing. One shared instance is exported, and it is always
 * executable.
 */
using System.ComponentModel.Composition;
using System;
using System.Windows.Input;

using Prism.Events;

using Daltetia.Host.Infrastructure.Events;
using System.Windows;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    [Export(typeof(SelectModuleInTuneViewCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SelectModuleInTuneViewCommand : ICommand
    {
        /// <summary>
        /// Set by MEF composition, so working instances must come from the container.
        /// </summary>
        [Import]
        private IEventAggregator _eva = null;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if(parameter is InputDspViewModel vm)
            {
                _eva.GetEvent<BringInputChannelIntoFocusInTuneViewEvent>()
                    .Publish(vm.Module.Input);
            }
            else if(parameter is OutputDspViewModel ovm)
            {
                _eva.GetEvent<BringOutputChannelIntoFocusInTuneViewEvent>()
                    .Publish(ovm.Subject);
            }
        }
    }
}
