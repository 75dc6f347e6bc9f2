/*
 * Shared helpers for the log file managers: the imported logging provider, locating or creating
 * the log folder, and revealing a file in Explorer.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Daltetia.Diagnostics;
using Daltetia.Host.Properties;

namespace Daltetia.Host.Providers
{
    internal abstract class LogFileManagerBase
    {
        [Import]
        protected ILoggingProvider _logging;

        protected async Task ShowInFileExplorer(string filePath)
        {
            // Explorer's /select switch opens the folder with the file highlighted, and the task
            // then waits 1.5 seconds before completing.
            var logFileProcessInfo = Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
            await Task.Delay(1500);
        }

        protected bool FetchArchivePath(out string path)
        {
            // The path under the user's Documents folder is set whatever happens; false means
            // creating the folder threw.
            path = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal), 
                        Resources.ApplicationTitle, 
                        Resources.LogsFolderName);

            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
