/*
 * Exports the application log to a file in the archive folder and reveals that file in File
 * Explorer. Open chooses the target name and runs the export on a background task through the
 * inherited Logging provider. Any exception is published as an InsertExceptionEvent instead of
 * being thrown.
 */
using log4net;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Prism.Events;
using Daltetia.Diagnostics;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;

namespace Daltetia.Host.Providers {
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DebugLogFileManager : LogFileManagerBase, ILogFileManager {
        private readonly IEventAggregator _eventAggregator;
        [ImportingConstructor]
        public DebugLogFileManager(IEventAggregator eventAggregator, ILoggingProvider logging) : base(logging) {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Returns false when the archive folder cannot be made, when the export reports failure,
        /// or when any step throws.
        /// </summary>
        public async Task<bool> Open(bool replaceFile) {
            try {
                string filePath;
                if(!FetchArchivePath(out var logPath)) {
                    return false;
                }

                var defaultFilePath = System.IO.Path.Combine(logPath, Properties.Resources.LogFileBodyName + "." + Properties.Resources.LogFileExtName);
                if (replaceFile) {
                    filePath = defaultFilePath;
                    if(System.IO.File.Exists(filePath)) {
                        System.IO.File.Delete(filePath);
                    }
                } else {
                    // Without replace, numbered names are tried from 1 upward; for example, if the
                    // default file and the one numbered 1 both exist, the one numbered 2 is used.
                    if (System.IO.File.Exists(defaultFilePath)) {
                        var index = 1;
                        do {
                            filePath = System.IO.Path.Combine(logPath, $"{Properties.Resources.LogFileBodyName} ({index++}).{Properties.Resources.LogFileExtName}");
                        } while (System.IO.File.Exists(filePath));
                    } else {
                        filePath = defaultFilePath;
                    }
                }
                filePath = System.IO.Path.GetFullPath(filePath);
                // Runs the export off the calling thread; Explorer is opened only when the export
                // reports success.
                var copied = await Task.Factory.StartNew(() => Logging.ExportToFile(filePath));

                if (copied) {
                    await ShowInFileExplorer(filePath);
                }

                return copied;
            }
            catch (Exception e) {
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo {
                    Exception = e,
                    Title = Properties.Resources.FailedToSaveLogFile
                });
                return false;
            }
        }
    }
}
