using System;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Prism.Events;
using Daltetia.Diagnostics;

namespace Daltetia.Host.Providers {
    /// <summary>
    /// The log export used outside debug sessions: the log is copied out and packed into a zip
    /// archive named after the day (LogFileBodyName with the date, e.g.
    /// "Daltetia-web-logs-20250131.zip") in the logs folder, as its one entry named without the
    /// extension. Without replaceFile an existing archive is kept and the first free numbered name
    /// is used, e.g. "... (1).zip".
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ZippedLogFileManager : LogFileManagerBase, ILogFileManager {
        private readonly IEventAggregator _eventAggregator;

        [ImportingConstructor]
        public ZippedLogFileManager(IEventAggregator eventAggregator, ILoggingProvider logging) : base(logging) {
            _eventAggregator = eventAggregator;
        }

        public async Task<bool> Open(bool replaceFile) {
            if (!FetchArchivePath(out var logPath)) {
                return false;
            }

            var bodyName = string.Format(Properties.Resources.LogFileBodyName, DateTime.Now.ToString("yyyyMMdd"));
            var extName = Properties.Resources.LogFileExtName;
            var filePath = Path.GetFullPath(Path.Combine(logPath, bodyName + "." + extName));
            if (!replaceFile) {
                var index = 1;
                while (File.Exists(filePath)) {
                    filePath = Path.GetFullPath(Path.Combine(logPath, $"{bodyName} ({index++}).{extName}"));
                }
            }

            string exportedLog = null;
            try {
                var zipped = await Task.Run(() => {
                    if (!Logging.ExportToFile(out exportedLog)) {
                        return false;
                    }
                    File.Delete(filePath);
                    using (var archive = ZipFile.Open(filePath, ZipArchiveMode.Create)) {
                        archive.CreateEntryFromFile(exportedLog, bodyName);
                    }
                    return true;
                });

                if (zipped) {
                    await ShowInFileExplorer(filePath);
                }
                return zipped;
            }
            catch (Exception e) {
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo {
                    Exception = e,
                    Title = Properties.Resources.FailedToZippedLogFile
                });
                return false;
            }
            finally {
                if (exportedLog != null) {
                    File.Delete(exportedLog);
                }
            }
        }
    }
}
