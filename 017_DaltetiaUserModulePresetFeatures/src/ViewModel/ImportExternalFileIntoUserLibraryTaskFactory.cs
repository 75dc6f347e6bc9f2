/*
 * Builds background tasks that import external library files into the user preset library. Create
 * fixes the file list as a queue and gives the task a new installer export plus the shared
 * services. The task runs on a pool thread: for each file it copies the file into a temporary
 * file, runs the installer on that copy, records the file as installed or failed, and publishes an
 * outcome event. On cancellation the leftover files are reported as cancelled, then TaskCanceled
 * and Cancelled are raised; otherwise TaskCompleted and Completed are raised. CleanUp releases the
 * installer export.
 */
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.Branding;
using Daltetia.ModuleConfig;
using Daltetia.Session;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.Providers;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel;

/// <summary>
/// With a shared creation policy the container holds one factory, but each Create call still makes
/// its own installer export.
/// </summary>
[Export]
[PartCreationPolicy(CreationPolicy.Shared)]
sealed internal class ImportExternalFileIntoUserLibraryTaskFactory
{
    readonly ExportFactory<CopyDbFolder2FolderLevelProvider> _copyDbFolder2FolderFactory;
    readonly ExportFactory<CopyPresetToFolderDropProvider> _copyPresetToFolderFactory;
    readonly ExportFactory<IConvertUser2MasterPresetRepoProvider> _convertUser2MasterFactory;
    readonly ExportFactory<IPresetLibraryAttributesProvider> _libraryAttributesFactory;
    readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _connFactory;
    readonly ExportFactory<IInstallUserDriveModulePresetLibraryProvider> _installFactory;
    readonly ITemporaryFilesProvider _tempFileProvider;
    readonly IDiscoveredPresetLibraries _presetLibraries;
    readonly IEventAggregator _eventAggregator;

    [ImportingConstructor]
    public ImportExternalFileIntoUserLibraryTaskFactory(
        ExportFactory<IConvertUser2MasterPresetRepoProvider> convertUser2MasterPresetRepoFactory,
        ExportFactory<IInstallUserDriveModulePresetLibraryProvider> installFactory,
        ExportFactory<IPresetLibraryAttributesProvider> libraryAttributeFactory,
        ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> connFactory,
        ExportFactory<CopyDbFolder2FolderLevelProvider> copyDbFolder2FolderProvider,
        ExportFactory<CopyPresetToFolderDropProvider> copyPresetToFolderProvider,
        ITemporaryFilesProvider tempFileProvider,
        IOemBrandingInfoProvider oemBrandingProvider,
        IDiscoveredPresetLibraries presetLibraries,
        IEventAggregator eventAggregator)
    {
        _copyPresetToFolderFactory = copyPresetToFolderProvider;
        _copyDbFolder2FolderFactory = copyDbFolder2FolderProvider;
        _presetLibraries = presetLibraries;
        _eventAggregator = eventAggregator;
        _convertUser2MasterFactory = convertUser2MasterPresetRepoFactory;
        _tempFileProvider = tempFileProvider;
        _installFactory = installFactory;
        _libraryAttributesFactory = libraryAttributeFactory;
        _connFactory = connFactory;
    }

    public ISequentialBackgroundTask Create(IEnumerable<FileInfo> filesToInstall)
    {
        // The file list is enumerated only once. Two or more files give a count title such as
        // "Importing 3 files", and an empty list gives "Importing 0 files" without calling First.
        var files = filesToInstall.ToList();

        var task = new ImportExternalFileIntoUserLibraryTask
        {
            Title = files.Count == 1 ? "Importing: " + files.First().Name : $"Importing {files.Count} files",
            WorkQueue = new Queue<FileInfo>(files),
            tempFileProvider = _tempFileProvider,
            installer = _installFactory.CreateExport(),
            presetLibraries = _presetLibraries,
            eventAggregator = _eventAggregator
        };

        return task;
    }

    sealed internal class ImportExternalFileIntoUserLibraryTask : ISequentialBackgroundTask, ISequentialBackgroundTaskInstallLibrariesEvents
    {
        public event EventHandler InstalledFirstItem;
        public event EventHandler<InstallLibrariesReportEventArgs> TaskCompleted;
        public event EventHandler TaskCancellationCommenced;
        public event EventHandler<InstallLibrariesReportEventArgs> TaskCanceled;
        public string Title { get; internal set; }
        public string Summary { get; internal set; }
        public object ResultViewModel => null;
        /// <summary>
        /// The callbacks are invoked without null checks, so the host must set ProgressChanged,
        /// ProgressMessageChanged, Completed and Cancelled before Start.
        /// </summary>
        public Action<int> ProgressChanged { get; set; }
        public Action<string> ProgressMessageChanged { get; set; }
        public Action Completed { get; set; }
        public Action Cancelled { get; set; }
        public Action Failed { get; set; }

        internal Queue<FileInfo> WorkQueue;
        internal ITemporaryFilesProvider tempFileProvider;
        internal ExportLifetimeContext<IInstallUserDriveModulePresetLibraryProvider> installer;
        internal IDiscoveredPresetLibraries presetLibraries;
        internal IEventAggregator eventAggregator;

        /// <summary>
        /// This state is reset at the start of each ProcessQueue call.
        /// </summary>
        private CancellationToken _token;
        private long _totalProgressUnits;
        private long _progressUnitsConsumed;
        private List<FileInfo> _installedItems;
        private List<FileInfo> _unscessfulItems;

        /// <summary>
        /// Disposes the installer export owned by this task, after which Install can no longer run.
        /// </summary>
        public void CleanUp()
        {
            installer.DisposeOf();
        }

        public void Start(CancellationToken token)
        {
            // Returns at once; an already cancelled token is handled by ProcessQueue, and a throw
            // during processing is logged and ends the task as cancelled, as it has no result view.
            Task.Run(() =>
            {
                try
                {
                    ProcessQueue(token);
                }
                catch (Exception ex)
                {
                    eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                    {
                        Exception = ex,
                        Details = "Processing the import queue",
                        Title = "User Preset Installation task"
                    });
                    Cancelled();
                }
            });
        }

        internal void ProcessQueue(CancellationToken token)
        {
            _token = token;
            // Progress is measured in bytes against the total size of the queued files at the
            // start.
            _totalProgressUnits = WorkQueue.Sum(i => i.Length);
            _progressUnitsConsumed = 0;
            _installedItems = new List<FileInfo>();
            _unscessfulItems = new List<FileInfo>();

            // The callback raises TaskCancellationCommenced when cancellation is requested; if the
            // token is already cancelled, it runs at once on this thread.
            _token.Register(() => MulticastEventer.CallAllAndCatch(TaskCancellationCommenced, this));

            while (!_token.IsCancellationRequested && WorkQueue.Any())
            {
                var source = WorkQueue.Dequeue();

                // The temporary copy is disposed at the end of every iteration, including the
                // continue and break paths.
                using (var workingFile = tempFileProvider.Create())
                {
                    ProgressMessageChanged($"Installing library {source.Name}");
                    // Progress is counted as each file starts, so files of 100 and 300 bytes
                    // report 25 and then 100.
                    _progressUnitsConsumed += source.Length;
                    ReportProgresss();

                    var installOutcome = new InstallOutcome
                    {
                        StartedOn = DateTime.Now,
                        Source = source
                    };

                    // A file dequeued after cancellation goes back onto the queue so it is
                    // reported as cancelled below; it is placed at the end, which can change the
                    // order of the leftover files.
                    if (_token.IsCancellationRequested)
                    {
                        WorkQueue.Enqueue(source);
                        break;
                    }

                    // TryCopy has already marked the file as failed with FormatError, so only the
                    // outcome is published before the next file.
                    if (!TryCopy(source, workingFile.Info, installOutcome))
                    {
                        eventAggregator.GetEvent<PresetLibraryInstallationOutcomeEvent>().Publish(installOutcome);
                        continue;
                    }

                    Install(workingFile, source, installOutcome);
                    // No outcome was set, so Install put the file back on cancellation; it is reported below.
                    if (installOutcome.CompletedOn == default)
                    {
                        break;
                    }

                    eventAggregator.GetEvent<PresetLibraryInstallationOutcomeEvent>().Publish(installOutcome);
                }
            }

            // Snapshot of the files never processed; it is empty after a normal run.
            var refinedQueue = WorkQueue.ToList();
            // If cancellation arrives after the last file has finished, the queue is empty and the
            // run is reported as completed.
            if (_token.IsCancellationRequested && refinedQueue.Any())
            {
                foreach (var source in refinedQueue)
                {
                    var installOutcome = new InstallOutcome
                    {
                        StartedOn = DateTime.Now,
                        Source = source,
                        Outcome = InstallLibraryResult.Cancelled
                    };

                    eventAggregator.GetEvent<PresetLibraryInstallationOutcomeEvent>().Publish(installOutcome);
                }

                // The report carries the leftover, installed and unsuccessful files.
                MulticastEventer.CallAllAndCatch(TaskCanceled, this,
                    new InstallLibrariesReportEventArgs(refinedQueue, _installedItems, _unscessfulItems));

                Cancelled();
            }
            else
            {
                MulticastEventer.CallAllAndCatch(TaskCompleted, this,
                    new InstallLibrariesReportEventArgs(refinedQueue, _installedItems, _unscessfulItems));
                Completed();
            }
        }

        /// <summary>
        /// The destination is overwritten. Any copy exception, whatever its cause, is logged
        /// through InsertExceptionEvent and recorded as FormatError.
        /// </summary>
        public bool TryCopy(FileInfo source, FileInfo destination, InstallOutcome installOutcome)
        {
            try
            {
                source.CopyTo(destination.FullName, true);
                return true;
            }
            catch (Exception x)
            {
                _unscessfulItems.Add(source);
                installOutcome.Outcome = InstallLibraryResult.FormatError;
                var exceptionInfo = new LogExceptionInfo
                {
                    Exception = x,
                    Details = $"Copying source file [{source.FullName}] to [{destination.FullName}]",
                    Title = "User Preset Installation task"
                };

                eventAggregator.GetEvent<InsertExceptionEvent>().Publish(exceptionInfo);
                return false;
            }
        }

        private void ReportProgresss()
        {
            // An empty total, such as no files or only zero-length files, reports 100, which
            // avoids a division by zero; multiplying in long keeps large byte counts from
            // overflowing, for example 150 of 600 bytes gives 25.
            ProgressChanged(_totalProgressUnits == 0 ? 100 : (int)((100 * _progressUnitsConsumed) / _totalProgressUnits));
        }

        /// <summary>
        /// An early return leaves the outcome unset, so CompletedOn stays default, and ProcessQueue
        /// uses that to tell it apart from a finished install.
        /// </summary>
        private void Install(ITemporaryFile workingFile, FileInfo source, InstallOutcome notificationInfo)
        {
            if (_token.IsCancellationRequested)
            {
                WorkQueue.Enqueue(source);
                return;
            }

            // The token is passed on so the installer itself can react to cancellation.
            var result = installer.Value.Execute(workingFile.FullName, _token);

            // Setting the outcome also stamps CompletedOn, whatever the result.
            notificationInfo.Outcome = result.Result;

            if (result.Result == InstallLibraryResult.NoError)
            {
                _installedItems.Add(source);
                // The installed library's folder tree is attached to the outcome that is published
                // afterwards.
                notificationInfo.RootFolder = result.Provider.FetchFolderTree();

                // The first successful install of this task raises InstalledFirstItem once; later
                // ones do not.
                if (_installedItems.Count == 1)
                {
                    MulticastEventer.CallAllAndCatch(InstalledFirstItem, this);
                }
                
                eventAggregator.GetEvent<UserLibraryInstalledEvent>().Publish(result.Provider);
            }
            else
            {
                _unscessfulItems.Add(source);
            }
        }
    }

    /// <summary>
    /// Setting Outcome also stamps CompletedOn with the current time, so CompletedOn stays default
    /// until an outcome is assigned, which ProcessQueue checks after Install.
    /// </summary>
    sealed internal class InstallOutcome : IPresetLibraryInstallationOutcome
    {
        private InstallLibraryResult _outcome;
        public FileInfo Source { get; internal set; }

        public RootFolder RootFolder { get; internal set; }

        public DateTime StartedOn { get; internal set; }

        public DateTime CompletedOn { get; internal set; }

        public InstallLibraryResult Outcome
        {
            get => _outcome;
            internal set
            {
                _outcome = value;
                CompletedOn = DateTime.Now;
            }
        }
    }
}
