/*
 * Builds and runs a background task that imports a batch of external library files into the user
 * preset library, one file at a time. The shared factory's Create turns the file list into a queue
 * and gives the task its own installer export, the temporary-file provider and the event
 * aggregator. Start moves ProcessQueue onto the thread pool. There each dequeued file is copied to
 * a fresh temporary file and passed to the installer, and its InstallOutcome is published, while
 * progress is measured in bytes of source file consumed. Cancellation leaves unprocessed files on
 * the queue, which are reported as canceled before the canceled or completed callbacks and events
 * fire; CleanUp disposes the installer afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;
using Daltetia.Branding;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.ModuleConfig.Providers;
using Daltetia.Session;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.Providers;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel {

    /// <summary>
    /// Exported as one shared instance, but each call to Create still produces an independent task
    /// with its own installer lifetime.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ImportExternalFileIntoUserLibraryTaskFactory {
        private readonly ExportFactory<CopyDbFolder2FolderLevelProvider> _copyDbFolder2FolderFactory;
        private readonly ExportFactory<CopyPresetToFolderDropProvider> _copyPresetToFolderFactory;
        private readonly ExportFactory<IConvertUser2MasterPresetRepoProvider> _convertUser2MasterFactory;
        private readonly ExportFactory<IPresetLibraryAttributesProvider> _libraryAttributesFactory;
        private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _connFactory;
        private readonly ExportFactory<IInstallUserDriveModulePresetLibraryProvider> _installFactory;
        private readonly ITemporaryFilesProvider _tempFileProvider;
        private readonly IDiscoveredPresetLibraries _presetLibraries;        
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Stores the injected services; Create passes the install factory, temporary-file
        /// provider, discovered libraries and event aggregator on to each task.
        /// </summary>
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
            IEventAggregator eventAggregator) {                       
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

        /// <summary>
        /// The input is enumerated once into a list, so the title and the queue agree. One file
        /// gives "Importing: name", and any other count, zero included, gives "Importing N files".
        /// CreateExport makes a new installer lifetime per task, which that task's CleanUp
        /// disposes.
        /// </summary>
        public ISequentialBackgroundTask Create(IEnumerable<FileInfo> filesToInstall) {

            var items = filesToInstall.ToList();
            var task = new ImportExternalFileIntoUserLibraryTask {
                Title = (items.Count == 1) ? "Importing: " + items.First().Name : $"Importing {items.Count} files",
                WorkQueue = new Queue<FileInfo>(items),
                tempFileProvider = _tempFileProvider,
                installer = _installFactory.CreateExport(),
                presetLibraries = _presetLibraries,
                eventAggregator = _eventAggregator
            };
            return task;

        }

        /// <summary>
        /// ProcessQueue resets the per-run fields, so the progress totals and result lists exist
        /// only once processing starts. The ProgressChanged, ProgressMessageChanged, Completed and
        /// Cancelled callbacks are invoked without null checks, so the host must assign them before
        /// Start.
        /// </summary>
        internal sealed class ImportExternalFileIntoUserLibraryTask : ISequentialBackgroundTask, ISequentialBackgroundTaskInstallLibrariesEvents {
            /// <summary>
            /// Files still to process; after a cancellation it holds the unprocessed files, and
            /// whether it is empty decides between the canceled and completed endings.
            /// </summary>
            internal Queue<FileInfo> WorkQueue;
            internal ITemporaryFilesProvider tempFileProvider;
            internal ExportLifetimeContext<IInstallUserDriveModulePresetLibraryProvider> installer;
            internal IDiscoveredPresetLibraries presetLibraries;                        
            internal IEventAggregator eventAggregator;

            private CancellationToken _token;
            /// <summary>
            /// Sum of all queued file lengths in bytes, used as the denominator for percentage
            /// progress.
            /// </summary>
            private long _totalProgressUnits;
            private long _progressUnitsConsumed;
            /// <summary>
            /// Filled as items succeed or fail, then handed to TaskCompleted or TaskCanceled in the
            /// report arguments.
            /// </summary>
            List<FileInfo> _installedItems;
            List<FileInfo> _unscessfulItems;

            /// <summary>
            /// Raised when the first install of a run succeeds.
            /// </summary>
            public event EventHandler InstalledFirstItem;
            public event EventHandler<InstallLibrariesReportEventArgs> TaskCompleted;
            public event EventHandler TaskCancellationCommenced;
            public event EventHandler<InstallLibrariesReportEventArgs> TaskCanceled;

            public string Title {
                get;
                internal set;
            }

            public string Summary {
                get;
                internal set;
            }

            public object ResultViewModel => null;

            public Action<int> ProgressChanged {
                get; set;
            }

            public Action<string> ProgressMessageChanged {
                get; set;
            }

            public Action Completed {
                get; set;
            }

            public Action Cancelled {
                get; set;
            }

            public Action Failed {
                get; set;
            }

            public void CleanUp() {
                // Dispose installer here, because the task is guaranteed to be done!
                installer.DisposeOf();
            }

            public void Start(CancellationToken token) {
                // we wrap the process work in a task, so that we don't queue the 
                // cancel/complete tasks to the thread that is used during working, 
                // thus forcing its durateion                
                Task.Run(() => {
                    try {
                        ProcessQueue(token);
                    } catch (Exception ex) {
                        // Any exception escaping ProcessQueue is published as a logged exception,
                        // and the task then ends through the Cancelled callback.
                        var info = new LogExceptionInfo {
                            Exception = ex,
                            Details = "Processing the import queue",
                            Title = "User Preset Installation task"
                        };
                        eventAggregator.GetEvent<InsertExceptionEvent>().Publish(info);
                        Cancelled();
                    }
                });
            }


            internal void ProcessQueue(CancellationToken token) {
                _token = token;
                // Progress is weighted by bytes: for files of 300 and 700 bytes the total is 1000.
                _totalProgressUnits = WorkQueue.Sum(i => i.Length);
                _progressUnitsConsumed = 0;
                _installedItems = new List<FileInfo>();
                _unscessfulItems = new List<FileInfo>();
                // If the token is already canceled, Register runs the callback at once, so
                // TaskCancellationCommenced is still raised.
                _token.Register(() => MulticastEventer.CallAllAndCatch(TaskCancellationCommenced, this));
                while (!_token.IsCancellationRequested && WorkQueue.Any()) {
                    var item = WorkQueue.Dequeue();
                    // Each file gets its own temporary working file, disposed at the end of the
                    // iteration, including on continue or break.
                    using (var workingFile = tempFileProvider.Create()) {
                        ProgressMessageChanged($"Installing library {item.Name}");
                        // The item's bytes are counted before it is worked on, so progress shows
                        // the file being started: with 300 and 700 bytes the first report is 30
                        // and the second 100.
                        _progressUnitsConsumed += item.Length;
                        ReportProgresss();
                        var notify = new InstallOutcome {
                            StartedOn = DateTime.Now,
                            Source = item
                        };

                        // A cancel seen before copying puts the item back on the queue, so it is
                        // reported as canceled after the loop.
                        if (_token.IsCancellationRequested) {
                            WorkQueue.Enqueue(item);
                            break;
                        }

                        // Step 1: Copy to working dir.                            
                        if (!TryCopy(item, workingFile.Info, notify)) {
                            // TryCopy has already marked the outcome Failed and recorded the item,
                            // so the outcome is published and the next file follows.
                            eventAggregator.GetEvent<PresetLibraryInstallationOutcomeEvent>().Publish(notify);
                            continue;
                        }

                        // Step 2: Install                           
                        Install(workingFile, item, notify);

                        // An item put back on the queue by Install has no outcome yet; it is
                        // reported below as interrupted.
                        if (notify.CompletedOn == default(DateTime)) {
                            break;
                        }

                        // Step 3: Notify UI of outcome                                                
                        eventAggregator.GetEvent<PresetLibraryInstallationOutcomeEvent>().Publish(notify);

                    }
                }

                // the workqueue can only contain elements if install has been cancelled, or some other external behaviour clears it
                var remainingInstallables = WorkQueue.ToList();


                // A cancellation with an empty queue still ends in the completed branch, as does a
                // token canceled only after the last file was taken.
                if (_token.IsCancellationRequested && remainingInstallables.Any()) {

                    foreach (var item in remainingInstallables) {
                        // Assigning Outcome in the initializer also stamps CompletedOn.
                        var notify = new InstallOutcome {
                            StartedOn = DateTime.Now,
                            Source = item,
                            Outcome = InstallLibraryResult.Canceled
                        };
                        eventAggregator.GetEvent<PresetLibraryInstallationOutcomeEvent>().Publish(notify);

                    }
                    // The report carries the files left unprocessed, the installed files and the
                    // failed files.
                    MulticastEventer.CallAllAndCatch(TaskCanceled, this, new InstallLibrariesReportEventArgs(remainingInstallables, _installedItems, _unscessfulItems));
                    Cancelled();
                } else {
                    MulticastEventer.CallAllAndCatch(TaskCompleted, this, new InstallLibrariesReportEventArgs(remainingInstallables, _installedItems, _unscessfulItems));
                    Completed();
                }
            }

            /// <summary>
            /// Overwrites the temporary file with the source. It relies on the _unscessfulItems
            /// list that ProcessQueue creates, so it works only during a run.
            /// </summary>
            public bool TryCopy(FileInfo source, FileInfo destination, InstallOutcome installOutcome) {
                try {
                    source.CopyTo(destination.FullName, true);
                    return true;
                } catch (Exception ex) {
                    _unscessfulItems.Add(source);
                    // Setting Outcome stamps CompletedOn, which ProcessQueue reads as a sign that
                    // this item has a result.
                    installOutcome.Outcome = InstallLibraryResult.Failed;
                    var info = new LogExceptionInfo {
                        Exception = ex,
                        Details = $"Copying source file [{source.FullName}] to [{destination.FullName}]",
                        Title = "User Preset Installation task"
                    };
                    eventAggregator.GetEvent<InsertExceptionEvent>().Publish(info);
                    return false;
                }
            }

            private void ReportProgresss() {
                // Integer division truncates toward zero. A total of zero, as when every queued
                // file is empty, reports 100 instead of dividing by zero.
                ProgressChanged(_totalProgressUnits == 0 ? 100 : (int)(100 * _progressUnitsConsumed / _totalProgressUnits));
            }

            private void Install(ITemporaryFile workingFile, FileInfo source, InstallOutcome notificationInfo) {

                // A second check narrows the gap after the copy. Returning without setting Outcome
                // leaves CompletedOn at its default, and ProcessQueue treats that as an
                // interrupted item.
                if (_token.IsCancellationRequested) {
                    WorkQueue.Enqueue(source);
                    return;
                }



                // The installer receives the token as well, and whatever result it returns is
                // recorded and published like any other.
                var result = installer.Value.Execute(workingFile.FullName, _token);
                notificationInfo.Outcome = result.Result;

                if (result.Result == InstallLibraryResult.Installed) {

                    _installedItems.Add(source);
                    // The installed library's folder tree is carried in the published outcome.
                    notificationInfo.RootFolder = result.Provider.FetchFolderTree();
                    // The count equals 1 only on the first success, so InstalledFirstItem fires at
                    // most once per run.
                    if (_installedItems.Count == 1) {
                        MulticastEventer.CallAllAndCatch(InstalledFirstItem, this);
                    }
                    eventAggregator.GetEvent<UserLibraryInstalledEvent>().Publish(result.Provider);
                } else {
                    _unscessfulItems.Add(source);
                }
            }

        }
        /// <summary>
        /// Outcome record published for each file; CompletedOn stays at its default until Outcome
        /// is assigned.
        /// </summary>
        internal sealed class InstallOutcome : IPresetLibraryInstallationOutcome {
            private InstallLibraryResult _outcome;

            public FileInfo Source {
                get;
                internal set;
            }

            public RootFolder RootFolder {
                get;
                internal set;
            }

            public DateTime StartedOn {
                get;
                internal set;
            }

            public DateTime CompletedOn {
                get;
                internal set;
            }

            public InstallLibraryResult Outcome {
                get => _outcome;
                // Every assignment, even of the same value, stamps CompletedOn with the local
                // time.
                internal set {
                    _outcome = value;
                    CompletedOn = DateTime.Now;
                }
            }
        }
    }
}
