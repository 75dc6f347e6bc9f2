using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Devices.Explorer.Module.ViewModel;

namespace Daltetia.Devices.Explorer.Module.Commands
{
    /// <summary>
    /// This is the command that restarts a device.
    /// </summary>
    [Export(typeof(RestartDeviceCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RestartDeviceCommand : ICommand
    {
        [Import]
        private DialogProvider _dialogProvider;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// It is always possible to Restart a device.
        /// </summary>
        public Boolean CanExecute(Object parameter) => true;

        /// <summary>
        /// Actual restarting of the device.
        /// </summary>
        public async void Execute(Object parameter)
        {
            // The parameter must be a PhysicalDeviceViewModel or null; any other type makes the
            // cast throw.
            PhysicalDeviceViewModel deviceVm = (PhysicalDeviceViewModel)parameter;
            if (deviceVm == null) return;

            if (!deviceVm.IsReady)
            {
                //When the device is not ready (opened) this command is skipped.
                return;
            }

            // Only the first Restart entity is used; a device without one gets no dialog.
            Restart restarter = deviceVm.UncategorizedEntities<Restart>().FirstOrDefault();
            //First determine if the device has the ability to be restarted.
            if (restarter != null)
            {
                //Ask the user if he really wants to Restart the device.
                MetroDialogSettings config = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Restart Now",
                    NegativeButtonText = "Cancel",
                    DefaultButtonFocus = MessageDialogResult.SecondAuxiliary
                };
                // The user is asked before anything is written, and only the affirmative answer
                // goes on to the restart.
                MessageDialogResult res = await _dialogProvider.ShowMessageAsync(String.Format("Restart device {0}?", deviceVm.DeviceName), "It may take several seconds to restart this device.", MessageDialogStyle.AffirmativeAndNegative, config);
                if (res == MessageDialogResult.Affirmative)
                {
                    // Writing false first means the following write of true is always a change,
                    // even when the value already held true.
                    restarter.Value = false;
                    restarter.Value = true;
                }
            }
        }
    }
}
