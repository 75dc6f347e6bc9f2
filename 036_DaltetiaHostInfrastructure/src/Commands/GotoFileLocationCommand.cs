/*
 * Opens Windows Explorer with a given file selected. Execute accepts a path string or a FileInfo
 * and confirms the file exists. It then either raises FileNotFound or runs Goto, which launches
 * explorer inside Task.Factory.StartNew. Goto reports through StartingExplorer, then
 * ExplorerStarted or ExplorerNotStarted. All events go through CallAllAndCatch, so a throwing
 * subscriber is logged and the later subscribers still run. A parameter of any other type does
 * nothing.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Daltetia.Host.Infrastructure.Events;

namespace Daltetia.Host.Infrastructure.Commands
{
    /// <summary>
    /// NonShared gives every importer a separate instance with its own event subscriptions.
    /// </summary>
    [Export(typeof(GotoFileLocationCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class GotoFileLocationCommand : ICommand
    {
        #region Interfaces
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        /*
         * Parameter will either be a string of a file path or a FileInfo object.
         */
        public async void Execute(object parameter)
        {
            if (parameter is string v) {
                if (File.Exists(v)) {
                    await Goto(new FileInfo(v), parameter);
                } else {
                    // The event carries the original string, not a FileInfo.
                    FileNotFound.CallAllAndCatch(this, new GotoFileLocationCommandEventArgs()
                    {
                        Parameter = parameter
                    });
                }
            } else if (parameter is FileInfo fi) {
                // Refresh discards cached attributes so Exists reflects the disk now, not when the
                // FileInfo was built.
                fi.Refresh();

                if (fi.Exists) {
                    await Goto(fi, parameter);
                } else {
                    FileNotFound.CallAllAndCatch(this, new GotoFileLocationCommandEventArgs()
                    {
                        Parameter = parameter
                    });
                }
            }
        }
        #endregion

        /// <summary>
        /// Public entry for callers holding a FileInfo; unlike Execute, it does no existence check.
        /// </summary>
        public async Task Goto(FileInfo fileInfo)
        {
            await Goto(fileInfo, fileInfo);
        }

        /// <summary>
        /// Events raised here carry the FileInfo and are called from inside the started task, not
        /// from the caller's context.
        /// </summary>
        private async Task Goto(FileInfo fileInfo, object parameter)
        {
            await Task.Factory.StartNew(() => {
                // The "/select," switch makes explorer open the containing folder with the file
                // highlighted; the quotes keep paths with spaces intact.
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = "explorer",
                    Arguments = string.Format("/e, /select, \"{0}\"", fileInfo.FullName)
                };

                try {
                    StartingExplorer.CallAllAndCatch(this, new GotoFileLocationCommandEventArgs()
                    {
                        Parameter = fileInfo
                    });
                    // Any exception from starting the process or from either wait lands in the
                    // catch and raises ExplorerNotStarted.
                    var p = Process.Start(startInfo);
                    p.WaitForInputIdle(); // Wait for Explorer to swap itself into the foreground
                    // ExplorerStarted follows whether explorer exited or the 3000 ms limit
                    // elapsed.
                    p.WaitForExit(3000); // Wait for a max of 3 seconds

                    ExplorerStarted.CallAllAndCatch(this, new GotoFileLocationCommandEventArgs()
                    {
                        Parameter = fileInfo
                    });
                } catch (Exception) {
                    ExplorerNotStarted.CallAllAndCatch(this, new GotoFileLocationCommandEventArgs()
                    {
                        Parameter = fileInfo
                    });
                }
            });
        }

        #region Events
        public event EventHandler<GotoFileLocationCommandEventArgs> FileNotFound;
        public event EventHandler<GotoFileLocationCommandEventArgs> StartingExplorer;
        public event EventHandler<GotoFileLocationCommandEventArgs> ExplorerStarted;
        public event EventHandler<GotoFileLocationCommandEventArgs> ExplorerNotStarted;
        #endregion
    }
    
}
