/*
 * Collects diagnostics, warnings, exception notices and preset-library install or export reports
 * from Prism events into one shared `Items` list that a flyout binds to. It also lets the user
 * save the log, open the log folder, clear the list or remove single entries. Each event handler
 * runs on the UI thread and adds or moves entries under a lock on `Items` itself, the same object
 * registered with WPF for collection synchronization. Any change to `Items` recomputes
 * `IsAttentionRequired`, and some handlers also set `IsOpen`. `Dispose` unsubscribes the two
 * exception handlers and releases the two exported navigation commands.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Commands;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Providers;
using Daltetia.ModuleConfig;
using Daltetia.Session;

#endregion

namespace Daltetia.Host.ViewModel
{
    /// <summary>
    /// Shared creation policy means the container hands every importer the same instance, so all
    /// views see one list.
    /// </summary>
    [Export(typeof(OutputFlyoutViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class OutputFlyoutViewModel : BindableBase, IDisposable
    {
        private readonly ILoggingProvider                                          _logging;
        private readonly IEventAggregator                                          _eva;
        private          bool                                                      _isOpen;
        private          bool                                                      _isDisposed;
        private          bool                                                      _isSaveLogFile;
        private          bool                                                      _isAttentionRequired;
        private readonly ILogFileManager                                           _fileMgr;
        private readonly ExportLifetimeContext<GotoFileLocationCommand>            _gotoFileCommandLtc;
        private readonly ExportLifetimeContext<GotoFolderLocationCommand>          _gotoFolderLocationCommandLtc;
        private readonly DelegateCommand                                           _exportCommand;
        private readonly ExportFactory<InstallExternalPresetLibrariesNotificationViewModelFactory> _importReportVmFactory;
        private readonly DelegateCommand                                           _gotoLogFolderCommand;
        private readonly DelegateCommand                                           _clearWindowCommand;

        [ImportingConstructor]
        internal OutputFlyoutViewModel(IEventAggregator                                               eventAggregator,
                                       ExportFactory<ZippedLogFileManager>                            zippedLogFileManagerFactory,
                                       ExportFactory<DebugLogFileManager>                             debugLogFileManagerFactory,
                                       ILoggingProvider                                               logging,
                                       ExportFactory<InstallExternalPresetLibrariesNotificationViewModelFactory> importReportVmFactory,
                                       ExportFactory<GotoFileLocationCommand>                         gotoFileLocationCommandFactory,
                                       ExportFactory<GotoFolderLocationCommand>                       gotoFolderCommandFactory)
        {
            _logging = logging;
            _eva     = eventAggregator;

            // The command body is a lambda that reads `_fileMgr` only when it runs, so it can
            // refer to a field assigned later in this constructor.
            _exportCommand = new DelegateCommand(async () =>
            {
                // `IsSaveLogFile` stays true while the save is in progress. The `finally` block
                // resets it even when `Open` throws, and that exception is swallowed.
                IsSaveLogFile = true;
                try
                {
                    // `ReplaceFile` is read at the time the command runs, so a binding can change
                    // it between saves.
                    bool isSaved = await _fileMgr.Open(ReplaceFile);
                }
                catch (Exception)
                {
                    // ignored
                }
                finally
                {
                    IsSaveLogFile = false;
                }
            });

            _importReportVmFactory = importReportVmFactory;

            _gotoLogFolderCommand = new DelegateCommand(GotoLogFolder);
            _clearWindowCommand   = new DelegateCommand(ClearWindow);

            Items = new ObservableCollection<object>();
            Items.CollectionChanged += Items_CollectionChanged;
            // Registering `Items` as its own lock makes WPF take the same lock used by the `lock
            // (Items)` blocks below whenever it reads the collection.
            BindingOperations.EnableCollectionSynchronization(Items, Items);
            // Diagnostics go to the top, so the newest one appears first.
            _eva.GetEvent<DiagnosticEvent>().Subscribe(w => Items.Insert(0, w), ThreadOption.UIThread);
            _eva.GetEvent<InsertExceptionEvent>().Subscribe(NotifyException, ThreadOption.UIThread);
            _eva.GetEvent<InsertUserFriendlyExceptionEvent>().Subscribe(NotifyFriendlyMessage, ThreadOption.UIThread);
            _eva.GetEvent<PresetLibraryInstallationOutcomeEvent>().Subscribe(Notify, ThreadOption.UIThread);
            // Export notifications are appended at the bottom, unlike the other entries, which are
            // inserted at the top.
            _eva.GetEvent<PresetLibraryExportNotificationEvent>().Subscribe(i => Items.Add(i), ThreadOption.UIThread);
            _eva.GetEvent<PresetLibraryFolderExportNotificationEvent>().Subscribe(i => Items.Add(i), ThreadOption.UIThread);
            // Warnings always go to the top. The flyout opens only when the session setting asks
            // for it.
            _eva.GetEvent<WarningEvent>().Subscribe(w =>
            {
                lock (Items)
                {
                    Items.Insert(0, w);
                }
                if (CurrentSessionConfiguration.ShowOutputFlyoutOnException)
                {
                    IsOpen = true;
                }
            }, ThreadOption.UIThread);

            // The debug log manager is used when a debugger is attached or the session is in debug
            // mode. In every other case the zipped manager is used.
            _fileMgr = ((System.Diagnostics.Debugger.IsAttached) ||
                         (CurrentSessionConfiguration.IsDebugMode))
                           ? (ILogFileManager)debugLogFileManagerFactory.CreateExport().Value : zippedLogFileManagerFactory.CreateExport().Value;

            _gotoFileCommandLtc           = gotoFileLocationCommandFactory.CreateExport();
            _gotoFolderLocationCommandLtc = gotoFolderCommandFactory.CreateExport();
            // Removing an item that is not in the list leaves `Items` unchanged and raises no
            // change notification.
            RemoveEntryCommand = new DelegateCommand<object>(item => Items.Remove(item));
        }

        public bool IsOpen
        {
            get => _isOpen;
            // Unlike the other properties, this setter raises `PropertyChanged` even when the
            // value is the same, so setting it to true again re-notifies the view.
            set
            {
                _isOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
            }
        }

        public bool IsSaveLogFile
        {
            get => _isSaveLogFile;
            set => SetProperty(ref _isSaveLogFile, value);
        }

        public ObservableCollection<object>         Items { get; }
        public ICommand                              ExportCommand => _exportCommand;
        public ICommand                              GotoLogFolderCommand => _gotoLogFolderCommand;
        public ICommand                              ClearWindowCommand => _clearWindowCommand;

        /// <summary>
        /// Outside debug mode, only one user-friendly entry is kept. A new message overwrites its
        /// text and moves it to the top. In debug mode, every raw info object is added.
        /// </summary>
        private void NotifyFriendlyMessage(LogUserFriendlyExceptionInfo w)
        {
            try
            {
                // The debug branch opens the flyout whatever `ShowOutputFlyoutOnException` says.
                if (System.Diagnostics.Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
                {
                    lock (Items)
                    {
                        Items.Insert(0, w);
                    }
                    IsOpen = true;
                }
                else
                {
                    lock (Items)
                    {
                        // This can also find the "Operation not allowed" entry added by
                        // `GotoLogFolder`, since it is the same type, and that entry would then be
                        // reused.
                        var existing = Items.OfType<UserFriendlyNotificationExceptionOccuredViewModel>().FirstOrDefault();
                        if (existing == null)
                        {
                            Items.Insert(0, new UserFriendlyNotificationExceptionOccuredViewModel
                            {
                                UserMessage = w.UserFriendlyMessage
                            });
                        }
                        else
                        {
                            existing.UserMessage = w.UserFriendlyMessage;
                            // Example: with Items = [warning, friendly], the entry is at index 1
                            // and is moved to index 0, giving [friendly, warning].
                            var n = Items.IndexOf(existing);
                            if (n != 0)
                            {
                                Items.Move(n, 0);
                            }
                        }
                    }
                    IsOpen = true;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// In debug mode the full exception info is listed. Otherwise a single generic entry
        /// without details stands for all exceptions and is moved to the top on each new one.
        /// </summary>
        private void NotifyException(LogExceptionInfo w)
        {
            try
            {
                if (System.Diagnostics.Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
                {
                    lock (Items)
                    {
                        Items.Insert(0, w);
                    }
                    if (CurrentSessionConfiguration.ShowOutputFlyoutOnException)
                    {
                        IsOpen = true;
                    }
                }
                else
                {
                    lock (Items)
                    {
                        // The generic entry has no per-exception state, so an existing one is only
                        // moved, not updated.
                        var existing = Items.OfType<UserNotificationExceptionOccuredViewModel>().FirstOrDefault();
                        if (existing == null)
                        {
                            Items.Insert(0, new UserNotificationExceptionOccuredViewModel());
                        }
                        else
                        {
                            var n = Items.IndexOf(existing);
                            if (n != 0)
                            {
                                Items.Move(n, 0);
                            }
                        }
                    }
                    if (CurrentSessionConfiguration.ShowOutputFlyoutOnException)
                    {
                        IsOpen = true;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// If the log file exists, Explorer opens with the file selected. Otherwise an entry is
        /// added, but the flyout is not opened.
        /// </summary>
        private void GotoLogFolder()
        {
            try
            {
                if (File.Exists(_logging.LogPath))
                {
                    // Any failure to start Explorer is swallowed by the catch below.
                    Process.Start("explorer.exe", $"/select,\"{@_logging.LogPath}\"");
                }
                else
                {
                    lock (Items)
                    {
                        Items.Insert(0, new UserFriendlyNotificationExceptionOccuredViewModel
                        {
                            UserMessage = "Operation not allowed"
                        });
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void ClearWindow()
        {
            lock (Items)
            {
                // Skipping `Clear` on an empty list avoids a needless Reset notification and a
                // needless recompute of `IsAttentionRequired`.
                if (Items.Any())
                {
                    Items.Clear();
                }
            }
        }

        public bool ReplaceFile { get; set; }

        /// <summary>
        /// Builds a notification for the report through a per-call factory export. The export is
        /// disposed when the call ends, while the notification stays in `Items`.
        /// </summary>
        private void Notify(IPresetLibraryInstallationOutcome report)
        {
            using (var outcome = _importReportVmFactory.CreateExport())
            {
                try
                {
                    var notification = outcome.Value.Create(report);
                    switch (report.Outcome)
                    {
                        case InstallLibraryResult.Installed:
                            // A new install report is placed just above the first earlier
                            // installed notification. Example: with [warning, installedA], index 1
                            // is found, giving [warning, new, installedA].
                            var firstSuccess = Items.OfType<PresetLibraryInstalledNotification>()
                                                    .FirstOrDefault();

                            if (firstSuccess == null)
                            {
                                Items.Insert(0, notification);
                            }
                            else
                            {
                                var index = Items.IndexOf(firstSuccess);
                                Items.Insert(index, notification);
                            }
                            break;

                        // Each of these outcomes puts its notification at the top. An outcome not
                        // listed here produces a notification that is never added.
                        case InstallLibraryResult.Failed:
                        case InstallLibraryResult.Denied:
                        case InstallLibraryResult.NotSupported:
                        case InstallLibraryResult.FileNotFound:
                        case InstallLibraryResult.InUseByAnotherProcess:
                        case InstallLibraryResult.UnauthorizedFileAccess:
                        case InstallLibraryResult.Canceled:
                            Items.Insert(0, notification);
                            break;
                    }
                }
                catch(Exception e)
                {
                    // The error is republished as an `InsertExceptionEvent`, which reaches
                    // `NotifyException` on the UI thread.
                    _eva.GetEvent<InsertExceptionEvent>()
                        .Publish(new LogExceptionInfo
                        {
                            Exception = e,
                            Details   = "Unexpected error submitting Preset Install Outcome",
                            Title     = "Installation Outcome Report Error"
                        });
                }
            }
        }

        /// <summary>
        /// True whenever `Items` holds at least one entry. Only `Items_CollectionChanged` sets it.
        /// </summary>
        public bool IsAttentionRequired
        {
            get => _isAttentionRequired;
            private set => SetProperty(ref _isAttentionRequired, value);
        }

        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Runs after every add, insert, move, remove or clear. For example, clearing the list
            // sets this to false.
            IsAttentionRequired = Items.Any();
        }

        public GotoFileLocationCommand    GotoFileCommand           => _gotoFileCommandLtc.Value;
        public GotoFolderLocationCommand  GotoFolderLocationCommand => _gotoFolderLocationCommandLtc.Value;
        public DelegateCommand<object>    RemoveEntryCommand        { get; }
        
        #region IDisposable
        /// <summary>
        /// The `_isDisposed` guard makes a second call do nothing, so the exported commands are
        /// released only once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _eva.GetEvent<InsertExceptionEvent>().Unsubscribe(NotifyException);
                    _eva.GetEvent<InsertUserFriendlyExceptionEvent>().Unsubscribe(NotifyFriendlyMessage);
                    _gotoFileCommandLtc.Dispose();
                    _gotoFolderLocationCommandLtc.Dispose();
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // `SuppressFinalize` tells the runtime that no finalizer cleanup is needed for this
            // instance.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
