/*
 * Wraps the add-virtual-device command so that a run also closes the flyout. Whether the command
 * is enabled, and the notices that this has changed, come straight from the wrapped command.
 * Whoever owns the flyout must set CloseFlyout before Execute runs, or the device is added and the
 * flyout stays open.
 */
namespace Daltetia.Devices.Explorer.Module.Commands
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows.Input;

    /// <summary>
    /// Adds the chosen virtual device through <see cref="AddOneVirtualDeviceCommand"/> and then
    /// closes the flyout through <see cref="CloseFlyout"/>, which the flyout's view model sets.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AddOneVirtualDeviceAndCloseFlyoutCommand : ICommand
    {
        private readonly AddOneVirtualDeviceCommand _addOneVirtualDeviceCommand;

        [ImportingConstructor]
        public AddOneVirtualDeviceAndCloseFlyoutCommand(AddOneVirtualDeviceCommand addOneVirtualDeviceCommand)
        {
            _addOneVirtualDeviceCommand = addOneVirtualDeviceCommand;
        }

        public Action CloseFlyout { get; set; }

        public bool CanExecute(object parameter)
        {
            return _addOneVirtualDeviceCommand.CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _addOneVirtualDeviceCommand.Execute(parameter);
            // This runs only after the add has returned without throwing, so a failed add leaves
            // the flyout open.
            CloseFlyout?.Invoke();
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are attached to the wrapped command's event, so its re-query notices reach
            // the button without this class raising any.
            add { _addOneVirtualDeviceCommand.CanExecuteChanged += value; }
            remove { _addOneVirtualDeviceCommand.CanExecuteChanged -= value; }
        }
    }
}
