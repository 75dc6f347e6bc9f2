using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Prism.Events;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Commands
{
    /// <summary>
    /// Triggers the publish of a request for the <see cref="DeviceSetupView"/> to focus on the <see cref="IDevice"/>
    /// instance used in the command's <see cref="Execute"/> call.
    /// </summary>
    [Export(typeof(BringDeviceIntoFocusInDeviceSetupViewCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class BringDeviceIntoFocusInDeviceSetupViewCommand : ICommand
    {
        /// <summary>
        /// <see cref="IEventAggregator"/> instance used to publish <see
        /// cref="BringDeviceIntoFocusInDeviceSetupViewEvent"/>
        /// events.
        /// </summary>
        private readonly IEventAggregator _eva;

        /// <summary>
        /// NonShared export, so each import gets its own instance over the injected aggregator.
        /// </summary>
        [ImportingConstructor]
        public BringDeviceIntoFocusInDeviceSetupViewCommand(IEventAggregator eva)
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

        /// <summary>
        /// A parameter that is not an IDevice is published as null, so subscribers must handle a
        /// null device.
        /// </summary>
        public void Execute(object parameter)
        {
            _eva.GetEvent<BringDeviceIntoFocusInDeviceSetupViewEvent>()
                .Publish(parameter as IDevice);
        }
    }
}
