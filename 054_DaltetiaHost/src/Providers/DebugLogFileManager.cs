/*
 * Exports the logging provider's log into the archive folder and then highlights the file in
 * Explorer. Open gets the folder from the base class, picks a free or replaced file name, runs the
 * export on a thread-pool task, and opens Explorer only when the export reports success. Any
 * exception along the way is published as an InsertExceptionEvent and Open returns false.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Properties;

namespace Daltetia.Host.Providers
{
    [Export]
    internal sealed class DebugLogFileManager : LogFileManagerBase, ILogFileManager
    {
        [Import]
        IEventAggregator _eventAggregator;

        public async Task<bool> Open(bool replaceFile)
        {
            try
            {
                string filePath;

                string _logPath;
                // If the folder cannot be found or created, Open returns false without publishing
                // an error event.
                if (!FetchArchivePath(out _logPath))
                {
                    return false;
                }

                var defaultFilePath = Path.Combine(_logPath, Resources.LogFileBodyName + "." + Resources.LogFileExtName);
                // Replace mode reuses the default name and deletes any existing file there first.
                if (replaceFile)
                {
                    filePath = defaultFilePath;
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                else
                {
                    if (File.Exists(defaultFilePath))
                    {
                        // Because of index++, the first candidate is (1). With body B and
                        // extension E, if B.E and B (1).E both exist, the loop settles on B (2).E.
                        int index = 1;
                        do
                        {
                            filePath = Path.Combine(
                                _logPath, string.Format(
                                    "{0} ({1}).{2}", Resources.LogFileBodyName, index++, Resources.LogFileExtName));
                        } while (File.Exists(filePath));
                    }
                    else
                    {
                        filePath = defaultFilePath;
                    }
                }

                filePath = Path.GetFullPath(filePath);
                // The export runs off the calling thread, and its result decides whether Explorer
                // opens and is also what Open returns.
                bool copied = await Task.Factory.StartNew(() => _logging.ExportToFile(filePath));

                //Show the exported file in the file explorer
                if (copied)
                {
                    await ShowInFileExplorer(filePath);
                }

                return copied;
            }
            catch (System.Exception e)
            {
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                    new LogExceptionInfo { Exception = e, Title = Resources.FailedToSaveLogFile });
                return false;
            }
        }
    }
}
