using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Devices.Explorer.Module.ViewModel;

namespace Daltetia.Devices.Explorer.Module.Commands
{
    /// <summary>
    /// This is the command that flushes overlays.
    /// </summary>
    [Export(typeof(FlushOverlaysCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FlushOverlaysCommand : ICommand
    {
        [Import]
        private DialogProvider _dialogProvider;
        
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// It is always possible to flush overlays.
        /// </summary>
        public Boolean CanExecute(Object parameter) => true;

        /// <summary>
        /// When executed, this will look for the first overlay flush entity on the device
        /// and, if one is found, will use that to flush overlays.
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

            // Only the first OverlayFlush entity is used; a device without one gets no dialog and
            // nothing changes.
            OverlayFlush flusher = deviceVm.UncategorizedEntities<OverlayFlush>().FirstOrDefault();
            //First determine if the device has the ability to flush overlays.
            if (flusher != null)
            {

                //Ask the user if he really wants to flush the overlays.
                MessageDialogResult res = await _dialogProvider.ShowMessageAsync(String.Format("Flush overlays in device {0}?", deviceVm.DeviceName), MessageDialogStyle.AffirmativeAndNegative);
                // Any other answer, such as closing the dialog, leaves the value untouched.
                if (res == MessageDialogResult.Affirmative)
                {
                    //When the value is still unknown.
                    if (flusher.Value == 0) flusher.Value = -1;
                    //This to alert the device to flush.
                    else if (flusher.Value != 0)
                    {
                        // The value goes to 0 and, after 300 ms, back to -1, so the last write is
                        // always a change to -1, even when it already held -1.
                        flusher.Value = 0;
                        await Task.Delay(300);
                        flusher.Value = -1;
                    }
                }
            }
        }
    }
}
