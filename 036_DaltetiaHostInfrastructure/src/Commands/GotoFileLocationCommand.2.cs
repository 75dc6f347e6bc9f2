/*
 * Opens Windows Explorer with a given file selected and reports each stage through events. Execute
 * accepts a path string or a FileInfo and ignores any other parameter; when the file is missing it
 * raises FileNotFound and does not start Explorer. Goto starts Explorer on a task, raising
 * StartingExplorer before and ExplorerStarted or ExplorerNotStarted after. Every event goes
 * through MulticastEventer.CallAllAndCatch, and those raised in Goto fire on the task's thread,
 * not the caller's.
 */
using Daltetia.Host.Infrastructure.Events;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Daltetia.Host.Infrastructure.Commands
{
    [Export(typeof(GotoFileLocationCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class GotoFileLocationCommand : ICommand
    {
        /// <summary>
        /// Never raised, because CanExecute returns true for every parameter.
        /// </summary>
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter)
        {
            return true;
        }
        public event EventHandler<GotoFileLocationCommandEventArgs> FileNotFound;
        public event EventHandler<GotoFileLocationCommandEventArgs> StartingExplorer;
        public event EventHandler<GotoFileLocationCommandEventArgs> ExplorerStarted;
        public event EventHandler<GotoFileLocationCommandEventArgs> ExplorerNotStarted;
        /// <summary>
        /// Because this is async void, the caller regains control at the first await, and the
        /// Explorer events arrive later.
        /// </summary>
        public async void Execute(object parameter)
        {
            if (parameter is string)
            {
                string filePath = parameter as string;
                if (File.Exists(filePath))
                {
                    await this.Goto(new FileInfo(filePath), parameter);
                }
                else
                {
                    MulticastEventer.CallAllAndCatch(this.FileNotFound, this, new GotoFileLocationCommandEventArgs() { Parameter = parameter });
                }
            }
            else if (parameter is FileInfo)
            {
                var fi = (FileInfo)parameter;
                // Refresh re-reads the disk, so Exists reflects the file's current state rather
                // than what was cached when the FileInfo was created.
                fi.Refresh();
                if (fi.Exists)
                {
                    await this.Goto(fi, parameter);
                }
                else
                {
                    MulticastEventer.CallAllAndCatch(this.FileNotFound, this, new GotoFileLocationCommandEventArgs() { Parameter = parameter });
                }
            }
        }
        /// <summary>
        /// Public entry for callers that already hold a FileInfo; the events raised by Goto carry
        /// the FileInfo in Parameter.
        /// </summary>
        public async Task Goto(FileInfo fileInfo)
        {
            await this.Goto(fileInfo, fileInfo);
        }
        private async Task Goto(FileInfo fileInfo, object parameter)
        {
            await Task.Factory.StartNew(() =>
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "explorer",
                    Arguments = string.Format("/e, /select, \"{0}\"", fileInfo.FullName)
                };
                try
                {
                    MulticastEventer.CallAllAndCatch(this.StartingExplorer, this, new GotoFileLocationCommandEventArgs() { Parameter = fileInfo });
                    var p = Process.Start(startInfo);
                    // Waits until Explorer's window is idle, then up to 3 seconds for the process
                    // to exit; ExplorerStarted follows whether or not it exited. Any exception
                    // here or from the start raises ExplorerNotStarted.
                    p.WaitForInputIdle();
                    p.WaitForExit(3000);
                    MulticastEventer.CallAllAndCatch(this.ExplorerStarted, this, new GotoFileLocationCommandEventArgs() { Parameter = fileInfo });
                }
                catch (Exception)
                {
                    MulticastEventer.CallAllAndCatch(this.ExplorerNotStarted, this, new GotoFileLocationCommandEventArgs() { Parameter = fileInfo });
                }
            });
        }
    }
}
