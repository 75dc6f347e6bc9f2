/*
 * Builds background tasks that install external preset library files one at a time. Create
 * snapshots the files into a queue and gives the task the shared temp file provider, library list
 * and event aggregator, plus a fresh installer export that the task releases in CleanUp. Start
 * runs ProcessQueue on a thread pool thread. Each file is copied to a temporary file, passed to
 * the installer, and its outcome is published. Files still queued after cancellation are reported
 * as cancelled. The host must set ProgressChanged, ProgressMessageChanged, Completed and Cancelled
 * before Start, because they are invoked without null checks.
 */
using Prism.Events;
using Daltetia.Branding;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.OemModulePreset.Features.Module.Providers;
using Daltetia.Session;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IConvertUser2MasterPresetRepoProvider = Daltetia.ModuleConfig.Providers.IConvertUser2MasterPresetRepoProvider;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ImportExternalFileIntoOemLibraryTaskFactory
    {
        private readonly ExportFactory<CopyDbFolder2FolderLevelProvider> _copyDbFolder2FolderFactory;
        private readonly ExportFactory<CopyPresetToFolderDropProvider> _copyPresetToFolderFactory;

        private readonly ExportFactory<IConvertUser2MasterPresetRepoProvider> _convertUser2MasterFactory;
        private readonly ExportFactory<IPresetLibraryAttributesProvider> _libraryAttributesFactory;
        private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _connFactory;
        private readonly ExportFactory<IInstallMasterDriveModulePresetLibraryProvider> _installFactory;
        private readonly ITemporaryFilesProvider _tempFileProvider;
        private readonly IDiscoveredPresetLibraries _presetLibraries;
        private readonly IEventAggregator _eventAggregator;

        [ImportingConstructor]
        public ImportExternalFileIntoOemLibraryTaskFactory(ExportFactory<IConvertUser2MasterPresetRepoProvider> convertUser2MasterPresetRepoFactory,
            ExportFactory<IInstallMasterDriveModulePresetLibraryProvider> installFactory,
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

        /// <summary>
        /// The input is enumerated once by ToList. One file named "a.db" gives the title
        /// "Importing: a.db", and three files give "Importing 3 files". An empty input gives a task
        /// whose loop never runs and that completes at once.
        /// </summary>
        public ISequentialBackgroundTask Create(IEnumerable<FileInfo> filesToInstall)
        {
            var files = filesToInstall.ToList();
            var task = new ImportExternalFileIntoOemLibraryTask
            {
                Title = files.Count == 1 ? $"Importing: {files.First().Name}" : $"Importing {files.Count} files",
                WorkQueue = new Queue<FileInfo>(files),
                tempFileProvider = _tempFileProvider,
                installer = _installFactory.CreateExport(),
                presetLibraries = _presetLibraries,
                eventAggregator = _eventAggregator
            };

            return task;
        }

        /// <summary>
        /// Work state lives in per-run fields that ProcessQueue resets. TryCopy and Install add to
        /// the installed and unsuccessful lists that end up in the final report.
        /// </summary>
        internal sealed class ImportExternalFileIntoOemLibraryTask : ISequentialBackgroundTask, ISequentialBackgroundTaskInstallLibrariesEvents
        {

            public string Title { get; internal set; }

            public string Summary { get; internal set; }

            /// <summary>
            /// This task never produces a result view model.
            /// </summary>
            public object ResultViewModel { get { return null; } }

            //Logic
            internal Queue<FileInfo> WorkQueue;
            internal ITemporaryFilesProvider tempFileProvider;
            internal ExportLifetimeContext<IInstallMasterDriveModulePresetLibraryProvider> installer;
            internal IDiscoveredPresetLibraries presetLibraries;
            internal IEventAggregator eventAggregator;

            private CancellationToken _token;
            /// <summary>
            /// Progress is measured in bytes: the summed length of every queued file.
            /// </summary>
            private long _totalProgressUnits;

            private long _progressUnitsConsumed;
            private List<FileInfo> _installedItems;
            private List<FileInfo> _unscessfulItems;
            /// <summary>
            /// InstalledFirstItem fires once per run, when the first file installs successfully.
            /// </summary>
            public event EventHandler InstalledFirstItem;
            public event EventHandler<InstallLibrariesReportEventArgs> TaskCompleted;
            public event EventHandler TaskCancellationCommenced;
            public event EventHandler<InstallLibrariesReportEventArgs> TaskCanceled;
            public Action<int> ProgressChanged { get; set; }
            public Action<string> ProgressMessageChanged { get; set; }
            public Action Completed { get; set; }
            public Action Cancelled { get; set; }
            public Action Failed { get; set; }


            /// <summary>
            /// Disposes the installer export that Create made for this task. The task cannot
            /// install anything after this call.
            /// </summary>
            public void CleanUp()
            {
                installer.DisposeOf();
            }

            public void Start(CancellationToken token)
            {
                // Start returns immediately. Any exception from the run is logged through the
                // event aggregator instead of reaching the caller.
                Task.Run(() =>
                {
                    try
                    {
                        ProcessQueue(token);
                    }
                    catch (Exception e)
                    {
                        eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo()
                        {
                            Exception = e,
                            Details = "Processing the library install queue",
                            Title = "OEM Preset Installation task"
                        });
                        // The task queue's Failed needs a result view model, which this task has
                        // none of, so a failure ends the task as cancelled.
                        Cancelled();
                    }
                });
            }

            internal void ProcessQueue(CancellationToken token)
            {
                _token = token;
                // Two files of 100 and 300 bytes give a total of 400 units.
                _totalProgressUnits = WorkQueue.Sum(i => i.Length);
                _progressUnitsConsumed = 0;
                _installedItems = new List<FileInfo>();
                _unscessfulItems = new List<FileInfo>();

                // The registration raises TaskCancellationCommenced when cancellation is
                // requested. If the token is already cancelled, .NET runs the callback at once.
                _token.Register(() => MulticastEventer.CallAllAndCatch(TaskCancellationCommenced, this));

                while (!_token.IsCancellationRequested && WorkQueue.Any())
                {
                    var source = WorkQueue.Dequeue();
                    // The temporary file is disposed at the end of every iteration, including on
                    // continue and break.
                    using (var workingFile = tempFileProvider.Create())
                    {
                        ProgressMessageChanged($"Installing library {source.Name}");

                        // Progress counts a file as soon as it starts. With files of 100 and 300
                        // bytes, the reports are 25 and then 100.
                        _progressUnitsConsumed += source.Length;
                        ReportProgresss();

                        var notificationInfo = new InstallOutcome { StartedOn = DateTime.Now, Source = source };

                        // A file taken after cancellation goes back onto the queue so it is
                        // reported as cancelled. Because it goes to the back, the queue order can
                        // change.
                        if (_token.IsCancellationRequested)
                        {
                            WorkQueue.Enqueue(source);
                            break;
                        }

                        // A failed copy is published with its Failed outcome, and the loop moves
                        // on to the next file.
                        if (!TryCopy(source, workingFile.Info, notificationInfo))
                        {
                            eventAggregator.GetEvent<PresetLibraryInstallationOutcomeEvent>().Publish(notificationInfo);
                            continue;
                        }

                        Install(workingFile, source, notificationInfo);
                        // No outcome means the file went back on the queue and is reported as cancelled below.
                        if (notificationInfo.CompletedOn == default(DateTime))
                        {
                            break;
                        }
                        eventAggregator.GetEvent<PresetLibraryInstallationOutcomeEvent>().Publish(notificationInfo);
                    }
                }

                // After cancellation this holds every file not yet processed. After a full run it
                // is empty.
                var cancelledFiles = WorkQueue.ToList();
                // The run is reported as cancelled only if the token is cancelled and files
                // remain. If cancellation arrives while the last file is with the installer and
                // the installer returns a result, the queue is empty and the run counts as
                // completed.
                if (_token.IsCancellationRequested && cancelledFiles.Any())
                {
                    foreach (var item in cancelledFiles)
                    {
                        var notificationInfo = new InstallOutcome
                        {
                            StartedOn = DateTime.Now,
                            Source = item,
                            Outcome = InstallLibraryResult.Canceled
                        };

                        eventAggregator.GetEvent<PresetLibraryInstallationOutcomeEvent>().Publish(notificationInfo);
                    }

                    MulticastEventer.CallAllAndCatch(TaskCanceled, this, new InstallLibrariesReportEventArgs(cancelledFiles, _installedItems, _unscessfulItems));
                    Cancelled();
                }
                else
                {
                    // On completion the cancelled list passed in the report is whatever is left in
                    // the queue, which is empty after a full run.
                    MulticastEventer.CallAllAndCatch(TaskCompleted, this, new InstallLibrariesReportEventArgs(cancelledFiles, _installedItems, _unscessfulItems));
                    Completed();
                }
            }

            /// <summary>
            /// The copy overwrites the destination. On failure, the source is recorded as
            /// unsuccessful, the outcome is set to Failed (which stamps CompletedOn), and the
            /// exception is logged.
            /// </summary>
            public bool TryCopy(FileInfo source, FileInfo destination, InstallOutcome installOutcome)
            {
                try
                {
                    source.CopyTo(destination.FullName, true);

                    return true;
                }
                catch (Exception e)
                {
                    _unscessfulItems.Add(source);
                    installOutcome.Outcome = InstallLibraryResult.Failed;

                    var info = new LogExceptionInfo()
                    {
                        Exception = e,
                        Details = "Copying source file [" + source.FullName + "] to [" + destination.FullName + "]",
                        Title = "OEM Preset Installation task"
                    };

                    eventAggregator.GetEvent<InsertExceptionEvent>().Publish(info);

                    return false;
                }

            }

            private void ReportProgresss()
            {
                // Multiplying before dividing in long arithmetic keeps precision; the result is
                // truncated. For example, 1 of 3 bytes gives 33. A total of zero, when every file
                // is empty, reports 100 instead of dividing by zero.
                ProgressChanged(_totalProgressUnits == 0 ? 100 : (int)(100 * _progressUnitsConsumed / _totalProgressUnits));
            }

            private void Install(ITemporaryFile workingFile, FileInfo source, InstallOutcome notificationInfo)
            {
                // Returning without setting an outcome leaves CompletedOn at its default.
                // ProcessQueue reads that default as "put back on the queue".
                if (_token.IsCancellationRequested)
                {
                    WorkQueue.Enqueue(source);
                    return;
                }

                // The installer gets the same token, and whatever result it returns becomes the
                // outcome, which stamps CompletedOn.
                var res = installer.Value.Execute(workingFile.FullName, _token);
                notificationInfo.Outcome = res.Result;


                if (res.Result == InstallLibraryResult.Installed)
                {
                    _installedItems.Add(source);
                    // The installed library's folder tree is attached so the published outcome
                    // carries it.
                    notificationInfo.RootFolder = res.Provider.FetchFolderTree();

                    if (_installedItems.Count == 1)
                    {
                        MulticastEventer.CallAllAndCatch(InstalledFirstItem, this);
                    }

                    // MasterLibraryInstalledEvent is published through SafeGuiInvoker rather than
                    // directly from this worker thread.
                    SafeGuiInvoker.TryInvoke(() =>
                    {
                        eventAggregator.GetEvent<MasterLibraryInstalledEvent>().Publish(res.Provider);
                    }, true);
                }
                else
                {
                    // Any result other than Installed is counted as unsuccessful, including a
                    // cancellation reported by the installer.
                    _unscessfulItems.Add(source);
                }
            }
        }

        /// <summary>
        /// Setting Outcome also stamps CompletedOn with the current time. This is how ProcessQueue
        /// tells whether a file got an outcome or was put back. Setting Outcome again restamps the
        /// time.
        /// </summary>
        internal sealed class InstallOutcome : IPresetLibraryInstallationOutcome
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



}
