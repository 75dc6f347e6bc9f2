/*
 * Shared helpers for classes that write log files: it holds the logging provider, resolves and
 * creates the logs folder, and opens File Explorer on a written file.
 */
using log4net;
using Daltetia.Host.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Daltetia.Host.Providers {
    internal abstract class LogFileManagerBase {
        protected Daltetia.Diagnostics.ILoggingProvider Logging { get; }
        protected LogFileManagerBase(Daltetia.Diagnostics.ILoggingProvider logging) {
            Logging = logging;
        }
        protected async Task ShowInFileExplorer(string filePath) {
            // With /select, Explorer opens the containing folder with the file highlighted; the
            // path is quoted so spaces survive, and the method then waits 1.5 seconds before
            // completing.
            Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
            await Task.Delay(1500);
        }

        protected bool FetchArchivePath(out string path) {
            // Application archive
            path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Properties.Resources.ApplicationTitle,
                Properties.Resources.LogsFolderName);

            try {
                // if archive directory does not exist, create it
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }

                return true;
            }
            catch (Exception ex) {
                CountlyAnalytics.CrashLogger.LogException(ex);
                return false;
            }
        }
    }
}
