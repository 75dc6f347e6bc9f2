/*
 * Opens a folder in Windows Explorer when executed with a path string naming an existing
 * directory; any other parameter, or a missing folder, does nothing. Launching and waiting run
 * inside Task.Factory.StartNew. Every exception is caught and discarded, so the caller receives no
 * sign of failure.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using System.IO;

namespace Daltetia.Host.Infrastructure.Commands
{
    [Export(typeof(GotoFolderLocationCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class GotoFolderLocationCommand : ICommand
    {
        #region Interfaces

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter)
        {
            if (parameter is string p) {
                // Directory.Exists is false for null, empty or inaccessible paths, which all end
                // silently.
                if (Directory.Exists(p)) {
                    await Goto(new DirectoryInfo(p));
                }
            }
        }

        #endregion

        private async Task Goto(DirectoryInfo directory)
        {
            await Task.Factory.StartNew(() => {
                // The folder is passed as the argument and as the working directory.
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = "explorer",
                    Arguments = "\"" + directory.FullName + "\"",
                    WorkingDirectory = directory.FullName
                };

                // Failures in Process.Start or the waits are swallowed; nothing is logged or
                // raised.
                try {
                    var p = Process.Start(startInfo);
                    p.WaitForInputIdle(); // Wait for Explorer to swap itself into the foreground
                    // The wait stops after at most 3000 ms, even if explorer is still running.
                    p.WaitForExit(3000); // Wait for a max of 3 seconds
                } catch (Exception) {
                }
            });
        }
    }
    
}
