/*
 * Opens a folder in Windows Explorer on a background task. Only a string naming an existing
 * directory is acted on: other parameters and missing folders are ignored without notice, and any
 * failure to start or wait on Explorer is swallowed.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Daltetia.Host.Infrastructure.Commands
{
    [Export(typeof(GotoFolderLocationCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class GotoFolderLocationCommand : ICommand
    {
        /// <summary>
        /// Never raised, because CanExecute returns true for every parameter.
        /// </summary>
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public async void Execute(object parameter)
        {
            if (parameter is string)
            {
                string directoryPath = parameter as string;
                if (Directory.Exists(directoryPath))
                {
                    await this.Goto(new DirectoryInfo(directoryPath));
                }
            }
        }
        private async Task Goto(DirectoryInfo directory)
        {
            await Task.Factory.StartNew(() =>
            {
                // The folder is passed as the argument and as the working directory.
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = "explorer",
                    Arguments = "\"" + directory.FullName + "\"",
                    WorkingDirectory = directory.FullName
                };
                try
                {
                    var p = Process.Start(startInfo);
                    // Waits until Explorer is idle, then up to 3 seconds for it to exit; this
                    // blocks only the task's thread, not the caller of Execute.
                    p.WaitForInputIdle();
                    p.WaitForExit(3000);
                }
                catch (Exception) { }
            });
        }
    }
}
