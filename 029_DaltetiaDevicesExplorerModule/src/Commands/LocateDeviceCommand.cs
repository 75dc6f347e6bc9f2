/*
 * Exported as one shared MEF part, this command pulses the first Wink entity of a ready physical
 * device by setting its Value to true and then false. It returns silently when there is no device,
 * the device isn't ready, or it has no Wink.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Daltetia.Data;
using Daltetia.Devices.Explorer.Module.ViewModel;

namespace Daltetia.Devices.Explorer.Module.Commands
{
    [Export(typeof(LocateDeviceCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LocateDeviceCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            // The hard cast throws InvalidCastException on a parameter of any other type, while
            // null passes through to the check below.
            var deviceViewModel = (PhysicalDeviceViewModel)parameter;
            if (deviceViewModel == null)
                return;

            if (!deviceViewModel.IsReady)
                return;

            var wink = deviceViewModel.UncategorizedEntities<Wink>().FirstOrDefault();
            if (wink == null)
                return;

            // The two assignments make a pulse that leaves Value false.
            wink.Value = true;
            wink.Value = false;
        }
    }
}
