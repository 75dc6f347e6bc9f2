/*
 * Builds and runs background tasks that import external preset library files one at a time. Create
 * snapshots the file list into a queue, gives the task a title and its own installer export, and
 * returns it unstarted; Start then runs ProcessQueue on the thread pool. Each file is copied to a
 * temporary working file and handed to the installer. Every file ends with a
 * PresetLibraryInstallationOutcomeEvent, including files left over after cancellation. CleanUp
 * releases the installer export once the task is finished.
 */
using CountlyAnalytics;
using Prism.Events;
using Daltetia.Branding;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.ModuleConfig;
using Daltetia.ModuleConfig.Providers;
using Daltetia.Session;
using Daltetia.UserModulePreset.Features.Module.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    /// <summary>
    /// Shared MEF part, so one factory instance is reused wherever it is imported, while each
    /// created task still gets its own installer.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ImportExternalFileIntoUserLibraryTaskFactory
    {
        private readonly ExportFactory<CopyDbFolder2FolderLevelProvider> _copyDbFolder2FolderFactory;
        private readonly ExportFactory<CopyPresetToFolderDropProvider> _copyPresetToFolderFactory;
        private readonly ExportFactory<IConvertUser2MasterPresetRepoProvider> _convertUser2MasterFactory;
        private readonly ExportFactory<IPresetLibraryAttributesProvider> _libraryAttributesFactory;
        private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _connFactory;
        private readonly ExportFactory<IInstallUserDriveModulePresetLibraryProvider> _installFactory;
        private readonly ITemporaryFilesProvider _tempFileProvider;
        private readonly IDiscoveredPresetLibraries _presetLibraries;
        private readonly IEventAggregator _eventAggregator;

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
            // Materialized once, so the count, the title and the queue all see the same files.
            var workQueue = filesToInstall.ToList();
            // One file gives "Importing: name", three give "Importing 3 files", and an empty list
            // gives "Importing 0 files" without calling First. The installer export is created per
            // task, so CleanUp must run when the task is done.
            var result = new ImportExternalFileIntoUserLibraryTask()
            {
                Title = workQueue.Count == 1
                    ? "Importing: " + workQueue.First().Name
                    : string.Format("Importing {0} files", workQueue.Count),
                WorkQueue = new Queue<FileInfo>(workQueue),
                tempFileProvider = _tempFileProvider,
                installer = _installFactory.CreateExport(),
                presetLibraries = _presetLibraries,
                eventAggregator = _eventAggregator,
            };
            // Returned unstarted. The callbacks must be assigned before Start, because
            // ProcessQueue invokes them without null checks.
            return result;
        }

        internal sealed class ImportExternalFileIntoUserLibraryTask : ISequentialBackgroundTask
        {
            /// <summary>
            /// Kept in a field so that Install checks the same token ProcessQueue was given.
            /// </summary>
            private CancellationToken _token;
            internal Queue<FileInfo> WorkQueue;
            internal ITemporaryFilesProvider tempFileProvider;
            internal ExportLifetimeContext<IInstallUserDriveModulePresetLibraryProvider> installer;
            internal IDiscoveredPresetLibraries presetLibraries;
            internal IEventAggregator eventAggregator;

            /// <summary>
            /// Progress is measured in bytes of source files, not in file count.
            /// </summary>
            private long _totalProgressUnits;
            private long _progressUnitsConsumed;

            public string Title { get; internal set; }
            public string Summary { get; internal set; }
            public object ResultViewModel
            {
                get
                {
                    return null;
                }
            }
            public Action<int> ProgressChanged { get; set; }
            public Action<string> ProgressMessageChanged { get; set; }
            public Action Completed { get; set; }
            public Action Cancelled { get; set; }
            public Action Failed { get; set; }

            public void CleanUp()
            {
                installer.DisposeOf();
            }

            public void Start(CancellationToken token)
            {
                // Runs off the calling thread, so Completed, Cancelled and the progress callbacks
                // fire on a thread-pool thread.
                Task.Run(() =>
                {
                    try
                    {
                        ProcessQueue(token);
                    }
                    catch (Exception ex)
                    {
                        // Any exception escaping ProcessQueue is published for logging, and the
                        // task then reports Cancelled.
                        eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo()
                        {
                            Exception = ex,
                            Details = "Processing the installation queue",
                            Title = "User Preset Installation task",
                        });
                        Cancelled();
                    }
                });
            }

            internal void ProcessQueue(CancellationToken token)
            {
                _token = token;

                // We can't garantee forward progress when more than 1 item is dequeuedfrom the queue,
                // instead we have to calculate the total number of bytes to be consumed in this task
                _totalProgressUnits = WorkQueue.Sum(i => i.Length);
                // Counts bytes already taken from the queue. For example, files of 100 and 300
                // bytes give a total of 400, and 100 is consumed once the first file starts.
                _progressUnitsConsumed = 0;

                // Each pass handles exactly one file. On cancellation the file is put back and the
                // loop exits, so the drain below reports it.
                while (WorkQueue.Any())
                {
                    var file = WorkQueue.Dequeue();
                    // The working file lives for the whole pass, so the installer can read it
                    // before the using block disposes it.
                    using (var workingFile = tempFileProvider.Create())
                    {
                        // StartedOn is stamped here; CompletedOn is stamped whenever Outcome is
                        // assigned.
                        var installOutcome = new InstallOutcome()
                        {
                            StartedOn = DateTime.Now,
                            Source = file
                        };

                        // This outcome object is never published. The file goes back to the queue,
                        // and the drain after the loop publishes a fresh Canceled outcome for it.
                        if (_token.IsCancellationRequested)
                        {
                            WorkQueue.Enqueue(file);
                            installOutcome.Outcome = InstallLibraryResult.Canceled;
                            break;
                        }

                        // We'll provide a pessimistic progress value by incrementing the progress before we start the copy
                        _progressUnitsConsumed += file.Length;

                        ProgressMessageChanged("Installing library " + file.Name);
                        // A failed copy has already set Outcome to Failed and logged the error.
                        // The file is reported and skipped, and the working file is still
                        // disposed.
                        if (!TryCopy(file, workingFile.Info, installOutcome))
                        {
                            eventAggregator.GetEvent<PresetLibraryInstallationOutcomeEvent>().Publish(installOutcome);
                            continue;
                        }

                        // Install always assigns Outcome, so the published outcome is Canceled,
                        // the installer's result, or Installed with its folder tree.
                        Install(workingFile, file, installOutcome);
                        eventAggregator.GetEvent<PresetLibraryInstallationOutcomeEvent>().Publish(installOutcome);
                    }
                }

                // If we dequeued while cancellation was requested we might not notify on all. The below Ensures all is notified
                if (_token.IsCancellationRequested)
                {
                    // Example: with files A, B and C, and cancellation seen before B, A is
                    // reported normally, B is re-queued behind C, and this drain reports C and
                    // then B as Canceled.
                    while (WorkQueue.Any())
                    {
                        var file = WorkQueue.Dequeue();
                        var installOutcome = new InstallOutcome()
                        {
                            StartedOn = DateTime.Now,
                            Source = file,
                        };
                        installOutcome.Outcome = InstallLibraryResult.Canceled;
                        eventAggregator.GetEvent<PresetLibraryInstallationOutcomeEvent>().Publish(installOutcome);
                    }
                }
                // Invoked after cancellation too; Cancelled is raised only from Start, when an
                // exception escapes.
                Completed();
            }

            /// <summary>
            /// Overwrite is allowed, so anything already at the working path is replaced. On
            /// failure the outcome is set to Failed, the exception is published with both paths,
            /// and false is returned instead of throwing.
            /// </summary>
            public bool TryCopy(FileInfo source, FileInfo destination, InstallOutcome installOutcome)
            {
                try
                {
                    source.CopyTo(destination.FullName, true);
                    return true;
                }
                catch (Exception ex)
                {
                    installOutcome.Outcome = InstallLibraryResult.Failed;
                    var info = new LogExceptionInfo()
                    {
                        Exception = ex,
                        Details = "Copying source file [" + source.FullName + "] to [" + destination.FullName + "]",
                        Title = "User Preset Installation task",
                    };
                    eventAggregator.GetEvent<InsertExceptionEvent>().Publish(info);
                    return false;
                }
            }

            private void ReportProgresss()
            {
                ProgressChanged((int)(100 * (_progressUnitsConsumed / _totalProgressUnits)));
            }

            private void Install(ITemporaryFile workingFile, FileInfo source, InstallOutcome notificationInfo)
            {
                // Checked again because cancellation may arrive during the copy; the installer
                // also receives the token for its own work.
                if (_token.IsCancellationRequested)
                {
                    notificationInfo.Outcome = InstallLibraryResult.Canceled;
                    return;
                }

                var res = installer.Value.Execute(workingFile.FullName, _token);
                notificationInfo.Outcome = res.Result;
                if (res.Result == InstallLibraryResult.Installed)
                {
                    // Read before returning, so the outcome published afterwards carries the
                    // installed library's folder structure.
                    notificationInfo.RootFolder = res.Provider.FetchFolderTree();
                    var provider = res.Provider;
                    // The provider is copied to a local that the lambda captures, and the event is
                    // published through SafeGuiInvoker rather than directly from this background
                    // thread.
                    SafeGuiInvoker.TryInvoke(() =>
                    {
                        eventAggregator.GetEvent<UserLibraryInstalledEvent>().Publish(provider);
                    }, true);
                }
            }
        }

        /// <summary>
        /// Result record for one source file; the same object is filled in during processing and
        /// then published.
        /// </summary>
        internal sealed class InstallOutcome : IPresetLibraryInstallationOutcome
        {
            public System.IO.FileInfo Source { get; internal set; }
            public RootFolder RootFolder { get; internal set; }
            public DateTime StartedOn { get; internal set; }
            public DateTime CompletedOn { get; internal set; }
            InstallLibraryResult _outcome;
            public InstallLibraryResult Outcome
            {
                get { return _outcome; }
                // Each assignment restamps CompletedOn, so CompletedOn marks the last time the
                // outcome was set, such as the moment a copy failed.
                internal set
                {
                    _outcome = value;
                    CompletedOn = DateTime.Now;
                }
            }
        }
    }
}
