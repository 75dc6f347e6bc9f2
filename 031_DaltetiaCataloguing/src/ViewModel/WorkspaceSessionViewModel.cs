/*
 * Drives the session library screen: it loads the tree of saved sessions and folders from
 * ISessionFileReader, keeps the tree editable (add, rename, delete, drag-and-drop move) and writes
 * changes back through ISessionFileWriter. Saving builds session records for the attached virtual
 * and physical devices, refreshes entity data that is still missing, captures a screenshot of the
 * matching canvas, and writes either a new session or an overwrite of the loaded one, with
 * progress shown on the browse view. Device arrival and termination events keep a live device
 * count and a save gate current, and that gate enables or disables both save commands. A browse
 * child view model and a matching child view model are swapped into CurrentViewModel as the user
 * selects items. Renames are written back only through PropertyChanged subscriptions made whenever
 * the tree is replaced, and moves, deletes and saves rely on ParentFolder links rebuilt after
 * reloads.
 */
using GongSolutions.Wpf.DragDrop;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.Security;
using Daltetia.Session;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Daltetia.Cataloguing.ViewModel
{
    /// <summary>
    /// MEF exports one shared instance per container and builds it through the constructor marked
    /// ImportingConstructor, so every dependency below comes from composition.
    /// </summary>
    [Export(typeof(WorkspaceSessionViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class WorkspaceSessionViewModel :
        BindableBase,
        IDisposable,
        IDropTarget,
        IDragSource
    {
        /// <summary>
        /// Keys under which the save and open dialog providers keep their setup; ExportDatabase
        /// reads the remembered folder for the export key to choose a free file name.
        /// </summary>
        private const string ExportDialogName = "export.session.file";
        private const string ImportDialogName = "import.session.file";
        /// <summary>
        /// _contribution and _groupies are injected here and also disposed in Dispose.
        /// </summary>
        private readonly GroupsContributionModelsCollection _contribution;
        private readonly GroupsSupervisorProvider _groupies;
        private readonly ISessionFileWriter _sessionFileWriter;
        private readonly ISessionFileExporter _sessionFileExporter;
        private readonly ISessionFileImporter _sessionFileImporter;
        private readonly IDeviceSessionProvider _deviceSessionProvider;
        private readonly IDeviceSessionSaveValidator _saveValidator;
        private readonly IRefreshEntitiesProvider _refreshEntitiesProvider;
        private readonly SaveFileDialogFactoryProvider _saveFileDialogProvider;
        private readonly OpenFileDialogFactoryProvider _openFileDialogProvider;
        private readonly ExportFactory<FileNamingStrategyProvider> _fileNamingFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly DelegateCommand _startCommand;
        private readonly DelegateCommand _exportDatabaseCommand;
        private readonly DelegateCommand _importDatabaseCommand;
        private readonly DelegateCommand _addFolder;
        private readonly DelegateCommand _sessionViewCommand;
        private readonly DelegateCommand _matchViewCommand;
        private readonly DelegateCommand _saveCurrentSessionCommand;
        private readonly DelegateCommand _saveToLoadedSessionCommand;
        private readonly DelegateCommand<SessionModel> _deleteSessionCommand;
        private readonly DelegateCommand<SessionFolder> _deleteFolderCommand;
        private readonly ISessionDeviceUpdateFactory _deviceSessionUpdateAdapterFactoryProvider;
        private readonly DelegateCommand<VirtualSessionFileDeviceViewModel> _removeVirtualDeviceCommand;
        private bool _disposed;
        /// <summary>
        /// _databaseGatherer supplies the file list written into every saved session;
        /// _sessionFileReader rebuilds the tree after saves and imports.
        /// </summary>
        private IDatabaseAggregator _databaseGatherer;
        private ISessionFileReader _sessionFileReader;
        /// <summary>
        /// _session backs AllSessions, the root level of the tree; nested items hang off
        /// SessionFolder.Items and point back through ParentFolder.
        /// </summary>
        private ObservableCollection<SessionTreeItem> _session;
        private SessionTreeItem _selectedSessionItem;
        /// <summary>
        /// _loadedSession is the target of SaveToLoadedSession; it is set only through
        /// NotifySessionLoaded and gates CanSaveToLoadedSession.
        /// </summary>
        private SessionModel _loadedSession;
        private bool _canLoadSessionFile;
        private bool _autoCreateVirtualDevices;
        private bool _autoDeleteVirtualDevices;
        /// <summary>
        /// The browse view model shows either a stored session or the live session, plus save
        /// progress and errors; its SaveBlockedReason is the save gate read by both CanSave
        /// methods.
        /// </summary>
        private readonly SessionBrowseViewModel _sessionBrowseViewModel;
        private readonly MatchingViewModel _matchingViewModel;
        private readonly AttachedDeviceSupervisors _supervisors;
        /// <summary>
        /// The live-session card: device count, time of last update and a screenshot, refreshed by
        /// UpdateCurrentSessionModel.
        /// </summary>
        private readonly CurrentSessionModel _currentSessionModel;
        private readonly DelegateCommand _showCurrentSessionCommand;
        /// <summary>
        /// True while the live device set, not a stored session, is shown; device events and view
        /// switches refresh the browse view only in that state.
        /// </summary>
        private bool _isCurrentSessionSelected;
        private object _currentViewModel;
        private readonly DialogProvider _dialogProvider;
        private readonly RackLocationNameMapProvider _rackLocationNameMapProvider;

        /// <summary>
        /// Holds either the browse or the matching child view model; IsMatchViewActive is raised
        /// only when SetProperty reports an actual change, which keeps the two properties in step.
        /// </summary>
        public object CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                if (SetProperty(ref _currentViewModel, value))
                {
                    RaisePropertyChanged(nameof(IsMatchViewActive));
                }
            }
        }

        /// <summary>
        /// Reference comparison against the single MatchingViewModel instance built in the
        /// constructor.
        /// </summary>
        public bool IsMatchViewActive => _currentViewModel == _matchingViewModel;

        private DateTime _lastActivationTime = DateTime.Now;
        private readonly object _devicesLock = new object();

        [ImportingConstructor]
        internal WorkspaceSessionViewModel(
            IEventAggregator eventAggregator,
            AttachedDeviceSupervisors supervisors,
            ExportFactory<PhysicalSessionFileDeviceViewModel> physicalDeviceViewModelFactory,
            IDatabaseAggregator gatherer,
            ISessionFileReader sessionFileReader,
            ISessionDeviceUpdateFactory deviceSessionUpdateAdapterFactoryProvider,
            IDeviceSessionProvider deviceSessionProvider,
            IDeviceSessionSaveValidator saveValidator,
            RackLocationNameMapProvider rackLocationNameMapProvider,
            IRackPositionCoordinator rackPositionCoordinator,
            ISessionValidationProvider sessionValidationProvider,
            GroupsContributionModelsCollection contribution,
            GroupsSupervisorProvider groupies,
            ISessionFileWriter sessionFileWriter,
            ISessionFileExporter sessionFileExporter,
            ISessionFileImporter sessionFileImporter,
            IRefreshEntitiesProvider refreshEntitiesProvider,
            SaveFileDialogFactoryProvider saveFileDialogProvider,
            OpenFileDialogFactoryProvider openFileDialogProvider,
            ExportFactory<FileNamingStrategyProvider> fileNamingFactory,
            IDriveModuleSessionInfoProvider driveModuleSessionInfoProvider,
            DialogProvider dialogProvider,
            Daltetia.Host.Infrastructure.Providers.Groups.ISessionDeviceGroupsApplier sessionGroups)
        {
            // Fields are assigned before the child view models are built and before any call reads
            // them; GetSessionFiles, the device subscriptions and RecomputeSaveGate come last
            // because they need the reader, the supervisors, the browse view model and both save
            // commands to exist.
            _dialogProvider = dialogProvider;
            _rackLocationNameMapProvider = rackLocationNameMapProvider;

            _databaseGatherer = gatherer;
            _sessionFileReader = sessionFileReader;

            _eventAggregator = eventAggregator;
            _supervisors = supervisors;
            _contribution = contribution;
            _groupies = groupies;
            _sessionFileWriter = sessionFileWriter;
            _sessionFileExporter = sessionFileExporter;
            _sessionFileImporter = sessionFileImporter;
            _deviceSessionProvider = deviceSessionProvider;
            _saveValidator = saveValidator;
            _refreshEntitiesProvider = refreshEntitiesProvider;
            _saveFileDialogProvider = saveFileDialogProvider;
            _openFileDialogProvider = openFileDialogProvider;
            _fileNamingFactory = fileNamingFactory;

            _exportDatabaseCommand = new DelegateCommand(ExportDatabase);
            _importDatabaseCommand = new DelegateCommand(ImportDatabaseCommand);
            _addFolder = new DelegateCommand(AddFolder);
            _sessionViewCommand = new DelegateCommand(SwitchToSessionView);
            _matchViewCommand = new DelegateCommand(SwitchToMatchView);
            _showCurrentSessionCommand = new DelegateCommand(ShowCurrentSession);
            // The save commands wrap the async work so that any exception escaping it is published
            // as an InsertExceptionEvent instead of leaving the command; their CanExecute results
            // are requeried through RecomputeSaveGate.
            _saveCurrentSessionCommand = new DelegateCommand(
                async () => { try { await SaveCurrentSession().ConfigureAwait(false); } catch (Exception ex) { _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Exception = ex, Details = "Failed to save current session.", Title = "WorkspaceSessionViewModel SaveCurrentSession" }); } },
                CanSaveCurrentSession);

            _saveToLoadedSessionCommand = new DelegateCommand(
                async () => { try { await SaveToLoadedSession().ConfigureAwait(false); } catch (Exception ex) { _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Exception = ex, Details = "Failed to save to the loaded session.", Title = "WorkspaceSessionViewModel SaveToLoadedSession" }); } },
                CanSaveToLoadedSession);
            // The delete commands log with the item name; the null-conditional keeps the message
            // buildable when the command parameter is null.
            _deleteSessionCommand = new DelegateCommand<SessionModel>(
                async session => { try { await Delete(session).ConfigureAwait(false); } catch (Exception ex) { _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Exception = ex, Details = "Failed to delete session '" + session?.Name + "'.", Title = "WorkspaceSessionViewModel DeleteSession" }); } });
            _deleteFolderCommand = new DelegateCommand<SessionFolder>(
                async folder => { try { await DeleteFolder(folder).ConfigureAwait(false); } catch (Exception ex) { _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Exception = ex, Details = "Failed to delete folder '" + folder?.Name + "'.", Title = "WorkspaceSessionViewModel DeleteFolder" }); } });

            // Start in live mode: the current-session card is shown in the browse view until a
            // stored session is selected.
            _currentSessionModel = new CurrentSessionModel();
            _isCurrentSessionSelected = true;
            _sessionBrowseViewModel = new SessionBrowseViewModel(
                eventAggregator, supervisors, gatherer, sessionFileReader,
                contribution, groupies, deviceSessionProvider, deviceSessionUpdateAdapterFactoryProvider);
            // MatchingViewModel receives this instance together with the shared providers and
            // services.
            _matchingViewModel = new MatchingViewModel(
                eventAggregator, supervisors, physicalDeviceViewModelFactory, this,
                gatherer, sessionFileReader, deviceSessionUpdateAdapterFactoryProvider,
                deviceSessionProvider, rackLocationNameMapProvider, rackPositionCoordinator,
                sessionValidationProvider, driveModuleSessionInfoProvider, dialogProvider, sessionGroups);
            _currentViewModel = _sessionBrowseViewModel;

            _removeVirtualDeviceCommand = new DelegateCommand<VirtualSessionFileDeviceViewModel>(
                vm => vm.Device.Terminate());            

            // Load the tree and link ParentFolder references before anything can select, move or
            // delete items, since those paths walk the links.
            GetSessionFiles();
            RebuildParentReferences();
            _deviceSessionUpdateAdapterFactoryProvider = deviceSessionUpdateAdapterFactoryProvider;

            // Device events are hooked before the first count so later arrivals update the model;
            // RecomputeSaveGate runs last so the save commands start with a correct CanExecute
            // state.
            SubscribeToDeviceEvents();
            UpdateCurrentSessionModel();
            _sessionBrowseViewModel.ShowCurrentSession(_currentSessionModel);
            _sessionBrowseViewModel.PropertyChanged += SessionBrowseViewModel_PropertyChanged;
            RecomputeSaveGate();
        }

        /// <summary>
        /// Live check of the name typed in the browse view. A blank name clears the error because
        /// SaveCurrentSession then generates one; any other name is trimmed and compared
        /// case-insensitively with every stored session. Example: typing ' Mix ' while a session
        /// 'mix' exists sets 'Name already in use'.
        /// </summary>
        private void SessionBrowseViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SessionBrowseViewModel.SessionName))
            {
                var name = _sessionBrowseViewModel.SessionName?.Trim();
                if (!string.IsNullOrWhiteSpace(name) && !IsSessionNameUnique(name))
                    _sessionBrowseViewModel.SessionNameError = "Name already in use";
                else
                    _sessionBrowseViewModel.SessionNameError = string.Empty;
            }
        }

        /// <summary>
        /// Save sequence: validate the name and rack layout, announce SessionSavingEvent, capture
        /// the screenshot, then gather, refresh and write on a worker thread, reload the tree, swap
        /// it in and finally select the new session. Each validation stop and each failure clears
        /// IsSaving, the failures through HandleSaveFailure.
        /// </summary>
        private async Task SaveCurrentSession()
        {
            try
            {
                _sessionBrowseViewModel.SaveErrorMessage = string.Empty;

                _sessionBrowseViewModel.IsSaving = true;
                _sessionBrowseViewModel.SaveStatusMessage = "Preparing to save...";

                // A blank name is replaced by GenerateUniqueSessionName; a typed name is trimmed.
                // Either kind of name still goes through the uniqueness check below.
                var sessionName = !string.IsNullOrWhiteSpace(_sessionBrowseViewModel.SessionName)
                    ? _sessionBrowseViewModel.SessionName.Trim()
                    : GenerateUniqueSessionName();

                // The edit-time check only sets an error text; this check is what actually stops
                // the save.
                if (!IsSessionNameUnique(sessionName))
                {
                    _sessionBrowseViewModel.IsSaving = false;
                    _sessionBrowseViewModel.SessionNameError = "Name already in use";
                    return;
                }

                _sessionBrowseViewModel.SessionNameError = string.Empty;

                string rackError;
                // Rack collisions abort before anything is written; the multi-line message from
                // TryValidateRackPositionsAreUnique becomes the save error.
                if (!TryValidateRackPositionsAreUnique(out rackError))
                {
                    _sessionBrowseViewModel.IsSaving = false;
                    _sessionBrowseViewModel.SaveStatusMessage = string.Empty;
                    _sessionBrowseViewModel.SaveErrorMessage = rackError;
                    return;
                }

                // SessionSavingEvent is published before any data is gathered, and the following
                // 50 ms delay lets the handlers and pending UI work run before the snapshot.
                _eventAggregator.GetEvent<SessionSavingEvent>().Publish();

                // This await keeps the captured context, so the code after it, including the
                // screenshot capture, continues on the thread that started the save.
                await Task.Delay(50);

                // A selected folder becomes the save target; a selected session or no selection
                // saves at the root.
                SessionFolder targetFolder = null;
                var selectedItem = SelectedSessionItem;
                if (selectedItem is SessionFolder selectedFolder)
                {
                    targetFolder = selectedFolder;
                }

                // Captured outside Task.Run because it reads WPF visuals, which can only be
                // accessed from their dispatcher thread.
                var screenshots = CapturePngScreenshots();

                // Worker-thread part: status texts go through UpdateSaveStatus rather than
                // straight to the browse view model, and the returned tuple carries the fresh tree
                // and the saved session back.
                var result = await Task.Run(async () =>
                {
                    UpdateSaveStatus("Collecting session information...");
                    // The null-conditional lets a null gatherer result pass through as a null file
                    // list.
                    var files = _databaseGatherer.GatherFiles()?.ToList();

                    UpdateSaveStatus("Reading device configurations...");
                    var sessionDevices = GatherConnectedDeviceClones();

                    UpdateSaveStatus("Checking device data...");
                    await RefreshPendingDeviceDataAsync(sessionDevices);

                    UpdateSaveStatus("Saving session...");
                    // The devices, name, folder, screenshots and the map returned by CopyMap are
                    // all handed to the writer in one call.
                    _sessionFileWriter.Save(files, sessionDevices, sessionName, targetFolder, screenshots, _rackLocationNameMapProvider.CopyMap());

                    UpdateSaveStatus("Finalizing...");
                    // The tree is re-read after writing, so the saved session is looked up among
                    // newly built objects; a null tree becomes empty.
                    var tree = _sessionFileReader.GetTree() ?? Enumerable.Empty<SessionTreeItem>();
                    var loadedSessions = new ObservableCollection<SessionTreeItem>(tree);

                    SessionModel savedSession = null;
                    // The folder is found again by Id because targetFolder belongs to the old tree
                    // and is not an element of the reloaded one. Session names are compared
                    // exactly here.
                    if (targetFolder != null)
                    {
                        var loadedFolder = FindFolderById(loadedSessions, targetFolder.Id);
                        savedSession = loadedFolder?.Items.OfType<SessionModel>().FirstOrDefault(s => s.Name == sessionName);
                    }
                    else
                    {
                        // For a root save, the root level is searched first and then each folder
                        // depth-first; the first exact name match wins.
                        savedSession = loadedSessions.OfType<SessionModel>().FirstOrDefault(s => s.Name == sessionName);
                        if (savedSession == null)
                        {
                            foreach (var folder in loadedSessions.OfType<SessionFolder>())
                            {
                                savedSession = FindSessionByNameRecursive(folder, sessionName);
                                if (savedSession != null)
                                    break;
                            }
                        }
                    }

                    return (loadedSessions, savedSession);
                });

                // The old tree is kept so its handlers and ValidateNameFunc closures can be
                // detached after the swap.
                var oldSessions = AllSessions;
                AllSessions = result.loadedSessions;
                // ParentFolder links are rebuilt before the notification, so anything reacting to
                // it sees a linked tree.
                RebuildParentReferences();
                RaisePropertyChanged(nameof(AllSessions));

                // The handler swap runs on the thread pool and is not awaited; renames in the new
                // tree are written through only once it has run.
                _ = Task.Run(() =>
                {
                    UnsubscribeFromPropertyChanges(oldSessions);
                    SubscribeToPropertyChanges(result.loadedSessions);
                });

                _sessionBrowseViewModel.SaveStatusMessage = "Session saved";

                // The success message stays visible for one second before the form is reset.
                await Task.Delay(1000);

                _sessionBrowseViewModel.IsSaving = false;
                _sessionBrowseViewModel.SaveStatusMessage = string.Empty;
                _sessionBrowseViewModel.SessionName = string.Empty;

                // Assigning SelectedSessionItem runs Select, which leaves live mode and opens the
                // saved session in the browse view.
                if (result.savedSession != null)
                {
                    SelectedSessionItem = result.savedSession;
                }
            }
            catch (UnauthorizedAccessException uaEx)
            {
                HandleSaveFailure(
                    "Could not save the session because access to the session library was denied. " +
                    "Check that the application has permission to write to the session folder.",
                    uaEx);
            }
            catch (DirectoryNotFoundException dnfEx)
            {
                HandleSaveFailure(
                    "Could not save the session because the session library folder is missing.",
                    dnfEx);
            }
            catch (DriveNotFoundException drvEx)
            {
                HandleSaveFailure(
                    "Could not save the session because the drive holding the session library is unavailable.",
                    drvEx);
            }
            catch (FileNotFoundException fnfEx)
            {
                HandleSaveFailure(
                    "Could not save the session because a required session library file is missing.",
                    fnfEx);
            }
            catch (PathTooLongException ptlEx)
            {
                HandleSaveFailure(
                    "Could not save the session because the chosen name makes the file path too long. " +
                    "Use a shorter session name.",
                    ptlEx);
            }
            catch (Exception ex)
            {
                HandleSaveFailure(
                    "Could not save the session because of an unexpected error. " +
                    "The details have been logged for the development team.",
                    ex);
            }
        }

        /// <summary>
        /// Overwrites the session recorded by NotifySessionLoaded with the current device state;
        /// unlike SaveCurrentSession it checks no name, leaves the tree as it is and selects
        /// nothing afterwards.
        /// </summary>
        private async Task SaveToLoadedSession()
        {
            // Read once into a local so that a NotifySessionLoaded call during the awaits cannot
            // redirect the write; with no loaded session nothing happens.
            var target = _loadedSession;
            if (target == null) return;

            try
            {
                _sessionBrowseViewModel.SaveErrorMessage = string.Empty;

                _sessionBrowseViewModel.IsSaving = true;
                _sessionBrowseViewModel.SaveStatusMessage = "Preparing to save...";

                string rackError;
                if (!TryValidateRackPositionsAreUnique(out rackError))
                {
                    _sessionBrowseViewModel.IsSaving = false;
                    _sessionBrowseViewModel.SaveStatusMessage = string.Empty;
                    _sessionBrowseViewModel.SaveErrorMessage = rackError;
                    return;
                }

                _eventAggregator.GetEvent<SessionSavingEvent>().Publish();

                await Task.Delay(50);

                var screenshots = CapturePngScreenshots();

                await Task.Run(async () =>
                {
                    UpdateSaveStatus("Collecting session information...");
                    var files = _databaseGatherer.GatherFiles()?.ToList();

                    UpdateSaveStatus("Reading device configurations...");
                    var sessionDevices = GatherConnectedDeviceClones();

                    UpdateSaveStatus("Checking device data...");
                    await RefreshPendingDeviceDataAsync(sessionDevices);

                    UpdateSaveStatus("Saving session...");
                    // Overwrite receives the same gathered data as a new save, but no name or
                    // folder.
                    _sessionFileWriter.Overwrite(target, files, sessionDevices, screenshots, _rackLocationNameMapProvider.CopyMap());
                });

                _sessionBrowseViewModel.SaveStatusMessage = "Session saved";

                await Task.Delay(1000);

                _sessionBrowseViewModel.IsSaving = false;
                _sessionBrowseViewModel.SaveStatusMessage = string.Empty;
            }
            catch (UnauthorizedAccessException uaEx)
            {
                HandleSaveFailure(
                    "Could not save the session because access to the session library was denied. " +
                    "Check that the application has permission to write to the session folder.",
                    uaEx, OverwriteFailureTitle, OverwriteFailureDetails);
            }
            catch (DirectoryNotFoundException dnfEx)
            {
                HandleSaveFailure(
                    "Could not save the session because the session library folder is missing.",
                    dnfEx, OverwriteFailureTitle, OverwriteFailureDetails);
            }
            catch (DriveNotFoundException drvEx)
            {
                HandleSaveFailure(
                    "Could not save the session because the drive holding the session library is unavailable.",
                    drvEx, OverwriteFailureTitle, OverwriteFailureDetails);
            }
            catch (FileNotFoundException fnfEx)
            {
                HandleSaveFailure(
                    "Could not save the session because a required session library file is missing.",
                    fnfEx, OverwriteFailureTitle, OverwriteFailureDetails);
            }
            catch (PathTooLongException ptlEx)
            {
                HandleSaveFailure(
                    "Could not save the session because the chosen name makes the file path too long. " +
                    "Use a shorter session name.",
                    ptlEx, OverwriteFailureTitle, OverwriteFailureDetails);
            }
            catch (Exception ex)
            {
                HandleSaveFailure(
                    "Could not save the session because of an unexpected error. " +
                    "The details have been logged for the development team.",
                    ex, OverwriteFailureTitle, OverwriteFailureDetails);
            }
        }

        /// <summary>
        /// Builds SessionDevice records for virtual devices first, then physical ones, from the
        /// supervisors' DevicesCopy. Devices for which Create returns null are left out, so the
        /// list can be shorter than the device count.
        /// </summary>
        private List<SessionDevice> GatherConnectedDeviceClones()
        {
            var result = new List<SessionDevice>();
            if (_supervisors?.Virtual != null)
            {
                foreach (var device in _supervisors.Virtual.DevicesCopy)
                {
                    var sd = _deviceSessionProvider.Create(device);
                    if (sd != null) result.Add(sd);
                }
            }
            if (_supervisors?.Physical != null)
            {
                foreach (var device in _supervisors.Physical.DevicesCopy)
                {
                    var sd = _deviceSessionProvider.Create(device);
                    if (sd != null) result.Add(sd);
                }
            }
            return result;
        }

        /// <summary>
        /// Collects ProgData and SnapData entities whose GarsanixBinaryValue is still null across
        /// all devices, asks the refresh provider to fill them and waits for Completed, TimedOut or
        /// 30 seconds, whichever comes first. The save goes on in every case, including an
        /// exception from Fill, so the write uses whatever values the entities hold at that point.
        /// </summary>
        private async Task RefreshPendingDeviceDataAsync(List<SessionDevice> sessionDevices)
        {
            var itemsToRefresh = new List<EntityBase>();

            // Devices without a DeviceState or AllEntities are skipped rather than failing the
            // save.
            itemsToRefresh.AddRange(
                sessionDevices
                    .Where(dc => dc?.DeviceState?.AllEntities != null)
                    .SelectMany(dc => dc.DeviceState.AllEntities.OfType<ProgData>()
                        .Where(p => p.GarsanixBinaryValue == null)));

            itemsToRefresh.AddRange(
                sessionDevices
                    .Where(dc => dc?.DeviceState?.AllEntities != null)
                    .SelectMany(dc => dc.DeviceState.AllEntities.OfType<SnapData>()
                        .Where(s => s.GarsanixBinaryValue == null)));

            // Nothing missing means no provider call and no wait.
            if (!itemsToRefresh.Any())
                return;

            UpdateSaveStatus("Refreshing device data...");
            TaskCompletionSource<bool> refreshTcs = new TaskCompletionSource<bool>();
            EventHandler<SynchronizationCompletedEventArgs> handler = null;
            EventHandler<EventArgs> timeoutHandler = null;
            // Each handler detaches both events so later provider events cannot reach this
            // finished save; TrySetResult tolerates both Completed and TimedOut firing.
            handler = (sender, e) =>
            {
                _refreshEntitiesProvider.Completed -= handler;
                _refreshEntitiesProvider.TimedOut -= timeoutHandler;
                refreshTcs.TrySetResult(true);
            };
            timeoutHandler = (sender, e) =>
            {
                _refreshEntitiesProvider.Completed -= handler;
                _refreshEntitiesProvider.TimedOut -= timeoutHandler;
                refreshTcs.TrySetResult(true);
            };
            // The handlers are attached before Fill, so a completion raised during Fill itself is
            // not missed.
            _refreshEntitiesProvider.Completed += handler;
            _refreshEntitiesProvider.TimedOut += timeoutHandler;
            try
            {
                _refreshEntitiesProvider.Fill(itemsToRefresh);
                // Task.WhenAny returns whichever task finishes first; comparing it with
                // refreshTcs.Task separates a provider signal from the 30000 ms delay.
                var refreshTask = Task.WhenAny(refreshTcs.Task, Task.Delay(30000));
                var completedInTime = await refreshTask == refreshTcs.Task;
                // On the local timeout neither handler has run, so they are detached here.
                if (!completedInTime)
                {
                    _refreshEntitiesProvider.Completed -= handler;
                    _refreshEntitiesProvider.TimedOut -= timeoutHandler;
                }
            }
            catch (Exception ex)
            {
                // A failure in Fill is logged and swallowed; the save continues with the data as
                // it is.
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                    new LogExceptionInfo
                    {
                        Title = "Entity Refresh Failed",
                        Details = "Failed to refresh device data before saving, continuing with save",
                        Exception = ex
                    });

                _refreshEntitiesProvider.Completed -= handler;
                _refreshEntitiesProvider.TimedOut -= timeoutHandler;
            }
        }

        /// <summary>
        /// Returns an array holding at most one image: the screenshot of the matching canvas, found
        /// by the element name 'zoomAndPanControl' in the main window. Any failure while finding or
        /// capturing yields no image instead of an error.
        /// </summary>
        private byte[][] CapturePngScreenshots()
        {
            byte[] match = null;
            try
            {
                Window mainWindow = Application.Current.MainWindow;
                var matchControl = VisualTreeHelpers.FindChild<Daltetia.Controls.ZoomAndPanControl>(mainWindow, "zoomAndPanControl");
                match = MatchingViewModel.CaptureElementScreenshot(matchControl);
            }
            catch { }

            // The capture is kept only if it is longer than eight bytes and its first eight bytes
            // equal the fixed values compared here; otherwise an empty array is returned, so
            // callers get a non-null array either way.
            return (match != null && match.Length > 8 &&
                    match[0] == 137 && match[1] == 80 && match[2] == 78 && match[3] == 71 &&
                    match[4] == 13 && match[5] == 10 && match[6] == 26 && match[7] == 10)
                ? new[] { match }
                : new byte[0][];
        }

        /// <summary>
        /// Resets the busy state, shows the user message and logs the exception. The default title
        /// and details are the ones for a new save; SaveToLoadedSession passes the overwrite ones.
        /// </summary>
        private void HandleSaveFailure(string userMessage, Exception ex, string logTitle = "Save Current Session Failed", string logDetails = "Failed to save the current session")
        {
            _sessionBrowseViewModel.IsSaving = false;
            _sessionBrowseViewModel.SaveStatusMessage = string.Empty;
            _sessionBrowseViewModel.SaveErrorMessage = userMessage;
            _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                new LogExceptionInfo
                {
                    Title = logTitle,
                    Details = logDetails,
                    Exception = ex
                });
        }

        /// <summary>
        /// Log title and details used for failures of SaveToLoadedSession.
        /// </summary>
        private const string OverwriteFailureTitle = "Save To Loaded Session Failed";
        private const string OverwriteFailureDetails = "Failed to overwrite the loaded session";

        /// <summary>
        /// Called from inside the save's Task.Run; the status text is handed to
        /// SafeGuiInvoker.InvokeAsync at DispatcherPriority.Render instead of being set on the
        /// browse view model directly from the worker.
        /// </summary>
        private void UpdateSaveStatus(string message)
        {
            SafeGuiInvoker.InvokeAsync(() =>
                _sessionBrowseViewModel.SaveStatusMessage = message,
                true,
                DispatcherPriority.Render);
        }

        /// <summary>
        /// Both supervisors report additions and terminations to the same handler;
        /// UnsubscribeFromDeviceEvents detaches these same four subscriptions in Dispose.
        /// </summary>
        private void SubscribeToDeviceEvents()
        {
            if (_supervisors?.Virtual != null)
            {
                _supervisors.Virtual.NewDeviceFound += OnDeviceChanged;
                _supervisors.Virtual.TerminateDevice += OnDeviceChanged;
            }
            if (_supervisors?.Physical != null)
            {
                _supervisors.Physical.NewDeviceFound += OnDeviceChanged;
                _supervisors.Physical.TerminateDevice += OnDeviceChanged;
            }
        }

        private void UnsubscribeFromDeviceEvents()
        {
            if (_supervisors?.Virtual != null)
            {
                _supervisors.Virtual.NewDeviceFound -= OnDeviceChanged;
                _supervisors.Virtual.TerminateDevice -= OnDeviceChanged;
            }
            if (_supervisors?.Physical != null)
            {
                _supervisors.Physical.NewDeviceFound -= OnDeviceChanged;
                _supervisors.Physical.TerminateDevice -= OnDeviceChanged;
            }
        }

        /// <summary>
        /// Arrivals and terminations refresh the live device count and the save gate together, so
        /// the save buttons follow the current device set.
        /// </summary>
        private void OnDeviceChanged(object sender, EventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                UpdateCurrentSessionDeviceCount();
                RecomputeSaveGate();
            }, true);
        }

        /// <summary>
        /// Counts devices from both supervisors, treating a missing supervisor or a null
        /// DevicesCopy as zero. Example: 3 virtual and 2 physical devices give DeviceCount 5. The
        /// browse view is refreshed only while the live session is displayed.
        /// </summary>
        private void UpdateCurrentSessionDeviceCount()
        {
            int count = 0;
            if (_supervisors?.Virtual != null)
            {
                count += _supervisors.Virtual.DevicesCopy?.Count ?? 0;
            }
            if (_supervisors?.Physical != null)
            {
                count += _supervisors.Physical.DevicesCopy?.Count ?? 0;
            }

            _currentSessionModel.DeviceCount = count;
            _currentSessionModel.LastUpdated = DateTime.Now;

            if (_isCurrentSessionSelected)
            {
                _sessionBrowseViewModel.RefreshCurrentSession();
            }
        }

        private void SwitchToMatchView()
        {
            CurrentViewModel = _matchingViewModel;
        }

        /// <summary>
        /// Returning to the browse view refreshes the live card first, including a new screenshot,
        /// when the live session is the one selected.
        /// </summary>
        private void SwitchToSessionView()
        {
            if (_isCurrentSessionSelected)
            {
                UpdateCurrentSessionModel();
                _sessionBrowseViewModel.ShowCurrentSession(_currentSessionModel);
            }
            CurrentViewModel = _sessionBrowseViewModel;
        }

        /// <summary>
        /// The live card is refreshed only if the browse view is showing it; the save gate is
        /// recomputed in every case, so the save buttons match the devices present when the view
        /// appears.
        /// </summary>
        internal void OnViewBecameVisible()
        {
            if (_isCurrentSessionSelected &&
                _currentViewModel == _sessionBrowseViewModel)
            {
                UpdateCurrentSessionModel();
                _sessionBrowseViewModel.ShowCurrentSession(_currentSessionModel);
            }
            RecomputeSaveGate();
        }

        /// <summary>
        /// Validates a snapshot of all devices; a non-empty SummaryMessage becomes
        /// SaveBlockedReason and blocks both save commands through their CanExecute methods, and
        /// RaiseCanExecuteChanged makes bound controls query them again.
        /// </summary>
        private void RecomputeSaveGate()
        {
            var allDevices = new List<IDevice>();
            var virtualDevices = _supervisors?.Virtual?.DevicesCopy;
            if (virtualDevices != null)
                allDevices.AddRange(virtualDevices);
            var physicalDevices = _supervisors?.Physical?.DevicesCopy;
            if (physicalDevices != null)
                allDevices.AddRange(physicalDevices);

            var result = _saveValidator.Validate(allDevices);
            _sessionBrowseViewModel.SaveBlockedReason = result.SummaryMessage;
            _saveCurrentSessionCommand.RaiseCanExecuteChanged();
            _saveToLoadedSessionCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A null or empty SaveBlockedReason means saving is allowed; a null browse view model also
        /// yields a null reason.
        /// </summary>
        private bool CanSaveCurrentSession()
        {
            return string.IsNullOrEmpty(_sessionBrowseViewModel?.SaveBlockedReason);
        }

        /// <summary>
        /// Overwriting additionally needs a loaded session.
        /// </summary>
        private bool CanSaveToLoadedSession()
        {
            return _loadedSession != null && string.IsNullOrEmpty(_sessionBrowseViewModel?.SaveBlockedReason);
        }

        /// <summary>
        /// Records the session to overwrite; passing null clears it. The three notifications keep
        /// HasLoadedSession, LoadedSessionName and the overwrite command's enabled state in step.
        /// </summary>
        internal void NotifySessionLoaded(SessionModel loadedSession)
        {
            _loadedSession = loadedSession;
            RaisePropertyChanged(nameof(HasLoadedSession));
            RaisePropertyChanged(nameof(LoadedSessionName));
            _saveToLoadedSessionCommand.RaiseCanExecuteChanged();
        }

        public bool HasLoadedSession => _loadedSession != null;
        public string LoadedSessionName => _loadedSession?.Name;

        public ICommand StartCommand => _startCommand;
        public ICommand AddFolderCommand => _addFolder;
        public ICommand DeleteSessionCommand => _deleteSessionCommand;
        public ICommand DeleteFolderCommand => _deleteFolderCommand;
        public ICommand ExportFileCommand => _exportDatabaseCommand;
        public ICommand ImportFileCommand => _importDatabaseCommand;
        public ICommand SessionViewCommand => _sessionViewCommand;
        public ICommand MatchViewCommand => _matchViewCommand;
        public ICommand ShowCurrentSessionCommand => _showCurrentSessionCommand;
        public ICommand SaveCurrentSessionCommand => _saveCurrentSessionCommand;
        public ICommand SaveToLoadedSessionCommand => _saveToLoadedSessionCommand;

        /// <summary>
        /// Private setter: only Select and ShowCurrentSession switch between live and stored mode.
        /// </summary>
        public bool IsCurrentSessionSelected
        {
            get => _isCurrentSessionSelected;
            private set => SetProperty(ref _isCurrentSessionSelected, value);
        }
        public CurrentSessionModel CurrentSession => _currentSessionModel;

        public ObservableCollection<SessionTreeItem> AllSessions
        {
            get => _session;
            set => SetProperty(ref _session, value);
        }

        /// <summary>
        /// Select runs before the field is set, so it still sees the previous value in
        /// _selectedSessionItem. A session opens it, null returns to the live session, and a folder
        /// is only recorded as the target for AddFolder and SaveCurrentSession.
        /// </summary>
        public SessionTreeItem SelectedSessionItem
        {
            get => _selectedSessionItem;
            set
            {
                Select(value);
                SetProperty(ref _selectedSessionItem, value);
            }
        }

        /// <summary>
        /// New folders get a fresh Guid and the name 'New Folder'. Under a selected folder the
        /// child is linked both ways and the selected folder is saved, since children are written
        /// with their parent; otherwise a root folder is created and saved on its own. The rename
        /// handler is attached at once because no tree reload follows.
        /// </summary>
        private void AddFolder()
        {
            var selectedItem = SelectedSessionItem;
            if (selectedItem is SessionFolder folder)
            {
                var newFolder = new SessionFolder
                {
                    Id = Guid.NewGuid(),
                    Name = "New Folder",
                    ParentFolderId = folder.Id,
                    ParentFolder = folder
                };
                newFolder.PropertyChanged += SessionTreeItem_PropertyChanged;
                folder.Items.Add(newFolder);
                _sessionFileWriter.Save(folder);
            }
            else
            {
                var newFolder = new SessionFolder
                {
                    Id = Guid.NewGuid(),
                    Name = "New Folder",
                    IsRootFolder = true
                };
                newFolder.PropertyChanged += SessionTreeItem_PropertyChanged;
                AllSessions?.Add(newFolder);
                _sessionFileWriter.Save(newFolder);
            }
            RaisePropertyChanged(nameof(AllSessions));
        }

        /// <summary>
        /// The rename handler is removed first so no Update is written for a session being deleted.
        /// A failed file delete is logged inside the worker and the session still leaves the tree.
        /// </summary>
        private async Task Delete(SessionModel session)
        {
            session.PropertyChanged -= SessionTreeItem_PropertyChanged;
            await Task.Run(() =>
            {
                try { _sessionFileWriter.Delete(session); }
                catch (Exception ex) { _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Title = "Delete Session Failed", Details = "Failed to delete session: " + session.Name, Exception = ex }); }
            });

            // A null ParentFolder means a root-level session, which lives directly in AllSessions.
            if (session.ParentFolder == null)
            {
                AllSessions?.Remove(session);
                RaisePropertyChanged(nameof(AllSessions));
            }
            else
            {
                session.ParentFolder.Items.Remove(session);
                // The session is stored inside its folder's tree, so the folder is saved without it.
                _sessionFileWriter.Save(session.ParentFolder);
                RaisePropertyChanged(nameof(AllSessions));
            }
        }

        /// <summary>
        /// The whole subtree is unsubscribed before deletion. If the writer's Delete throws, the
        /// exception leaves this method, the tree stays as it was and the command wrapper logs it.
        /// </summary>
        private async Task DeleteFolder(SessionFolder folder)
        {
            await Task.Run(() => UnsubscribeFromPropertyChanges(new[] { folder }));

            await Task.Run(() => _sessionFileWriter.Delete(folder));

            // Root folders sit in AllSessions; nested ones are removed from their parent's Items
            // through the ParentFolder link.
            if (folder.IsRootFolder)
            {
                AllSessions?.Remove(folder);
                RaisePropertyChanged(nameof(AllSessions));
            }
            else
            {
                folder.ParentFolder.Items.Remove(folder);
                RaisePropertyChanged(nameof(AllSessions));
            }
        }
        /// <summary>
        /// Reconnects every nested item to its containing folder by walking each root folder
        /// recursively; root-level items themselves are not touched. Moves, deletes, IsDescendantOf
        /// and GetRootFolder read these links, which is why this runs after tree reloads.
        /// </summary>
        private void RebuildParentReferences()
        {
            foreach (var topLevelItem in AllSessions)
            {
                if (topLevelItem is SessionFolder folder)
                {
                    RebuildParentReferences(folder);
                }
            }
        }

        private void RebuildParentReferences(SessionFolder folder)
        {
            foreach (var item in folder.Items)
            {
                item.ParentFolder = folder;
                if (item is SessionFolder childFolder)
                {
                    RebuildParentReferences(childFolder);
                }
            }
        }

        /// <summary>
        /// A SessionModel leaves live mode, is passed to both child view models and brings up the
        /// browse view; null falls back to the live session; a folder changes nothing here.
        /// </summary>
        private void Select(SessionTreeItem sessionSelected)
        {
            if (sessionSelected is SessionModel session)
            {
                IsCurrentSessionSelected = false;
                _matchingViewModel.SessionFileSelected(session);
                _sessionBrowseViewModel.SessionFileSelected(session);
                CurrentViewModel = _sessionBrowseViewModel;
            }
            else if (sessionSelected == null)
            {
                ShowCurrentSession();
            }
        }
        /// <summary>
        /// Sets the backing field and raises the notification by hand instead of assigning
        /// SelectedSessionItem, because the setter would call Select(null), which would call this
        /// method again without end.
        /// </summary>
        private void ShowCurrentSession()
        {
            IsCurrentSessionSelected = true;
            _selectedSessionItem = null;
            RaisePropertyChanged(nameof(SelectedSessionItem));
            UpdateCurrentSessionModel();
            _sessionBrowseViewModel.ShowCurrentSession(_currentSessionModel);
            CurrentViewModel = _sessionBrowseViewModel;
        }

        /// <summary>
        /// Same count as UpdateCurrentSessionDeviceCount plus a fresh screenshot of the matching
        /// canvas. Any failure in the capture, including a missing Application.Current or main
        /// window, leaves ScreenshotData null instead of throwing.
        /// </summary>
        private void UpdateCurrentSessionModel()
        {
            int count = 0;
            if (_supervisors?.Virtual != null)
            {
                count += _supervisors.Virtual.DevicesCopy?.Count ?? 0;
            }
            if (_supervisors?.Physical != null)
            {
                count += _supervisors.Physical.DevicesCopy?.Count ?? 0;
            }

            _currentSessionModel.DeviceCount = count;
            _currentSessionModel.LastUpdated = DateTime.Now;

            try
            {
                Window mainWindow = Application.Current.MainWindow;
                var matchControl = VisualTreeHelpers.FindChild<Daltetia.Controls.ZoomAndPanControl>(
                    mainWindow, "zoomAndPanControl");
                _currentSessionModel.ScreenshotData = MatchingViewModel.CaptureElementScreenshot(matchControl);
            }
            catch
            {
                _currentSessionModel.ScreenshotData = null;
            }
        }

        /// <summary>
        /// Exports the selected session or folder. The naming strategy receives the '.lsf' files
        /// already in the dialog's remembered folder, top level only, and the default of the item
        /// name plus '.lsf', and returns the name the dialog offers. The export itself runs on a
        /// worker thread once the dialog invokes the callback, and failures are logged.
        /// </summary>
        private void ExportDatabase()
        {
            // The item is captured now, so the dialog callback exports this item even if the
            // selection changes before it runs.
            var itemToExport = SelectedSessionItem;
            if (itemToExport == null)
                return;

            var defaultFilename = SelectedSessionItem.Name + ".lsf";
            string initialFileName;
            // The naming strategy is created for this one export through the MEF ExportFactory and
            // released when the using block ends.
            using (var fileNamingContext = _fileNamingFactory.CreateExport())
            {
                var dialogSetup = _saveFileDialogProvider.FetchDialogSetup(ExportDialogName);
                initialFileName = fileNamingContext.Value.NextName(dialogSetup.SelectedFolder
                    .EnumerateFiles("*.lsf", SearchOption.TopDirectoryOnly)
                    .ToList<FileInfo>(),
                    defaultFilename
                );
            }

            var saveFileDialog = _saveFileDialogProvider.Create(
                ExportDialogName,
                "Export Session File",
                initialFileName,
                Properties.Resources.SessionFileFilters,
                async filePath =>
                {
                    try
                    {
                        await Task.Run(() =>
                            _sessionFileExporter.Export(filePath, new List<SessionTreeItem> { itemToExport }));
                    }
                    catch (Exception ex)
                    {
                        _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                            new LogExceptionInfo
                            {
                                Title = "Export Session File Failed",
                                Details = "Failed to export session file to: " + filePath,
                                Exception = ex
                            });
                    }
                });

            saveFileDialog.Show();
        }

        /// <summary>
        /// After an import attempt, whether it succeeded or was logged as failed, the tree is
        /// reloaded so imported sessions appear.
        /// </summary>
        private void ImportDatabaseCommand()
        {
            var openFileDialog = _openFileDialogProvider.Create(
                ImportDialogName,
                "Import Session File",
                Properties.Resources.SessionFileFilters,
                async fileName =>
                {
                    try
                    {
                        await Task.Run(() => _sessionFileImporter.Import(fileName));
                    }
                    catch (Exception ex)
                    {
                        _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(
                            new LogExceptionInfo
                            {
                                Title = "Import Session File Failed",
                                Details = "Failed to import session file: " + fileName,
                                Exception = ex
                            });
                    }
                    await GetSessionFilesAsync();
                });

            openFileDialog.Show();
        }

        /// <summary>
        /// Turns a stored device description into a request for a new racked virtual device: model,
        /// channel and rack fields come from SourceDeviceInfo, the brand from
        /// CurrentBrandPrincipal, and the request is published as CreateVirtualDeviceInRackEvent
        /// for its subscribers to act on. DeviceName is set to the OEM model name.
        /// </summary>
        private void CreateAndUpdateVirtualDevices(SessionDevice sessionDevice)
        {
            var sourceDeviceInfo = sessionDevice.SourceDeviceInfo;
            var newRackedVirtualDeviceInfo = new NewRackedVirtualDeviceInfo
            {
                OemBrandId = CurrentBrandPrincipal.CurrentBrand.Id,
                OemBrandName = CurrentBrandPrincipal.CurrentBrand.Name,
                DeviceName = sourceDeviceInfo.OemModelName,
                ModelNo = sourceDeviceInfo.ModelNo,
                InterfaceNo = sourceDeviceInfo.InterfaceNo,
                OemModelName = sourceDeviceInfo.OemModelName,
                Architecture = sourceDeviceInfo.Architecture,
                InputChannelCount = sourceDeviceInfo.InputChannelCount,
                OutputChannelCount = sourceDeviceInfo.OutputChannelCount,
                IsDanteInstalled = sourceDeviceInfo.IsDanteInstalled,
                RackLocation = sourceDeviceInfo.RackLocation,
                RackPosition = sourceDeviceInfo.RackPosition
            };

            _eventAggregator.GetEvent<CreateVirtualDeviceInRackEvent>().Publish(newRackedVirtualDeviceInfo);
        }

        /// <summary>
        /// Synchronous reload used by the constructor: old handlers are detached before the new
        /// tree is subscribed, and any failure leaves an empty, non-null tree so later walks of
        /// AllSessions do not meet null. ParentFolder links are rebuilt by the caller.
        /// </summary>
        private void GetSessionFiles()
        {
            try
            {
                // Unsubscribe from old objects first
                UnsubscribeFromPropertyChanges(AllSessions);

                var tree = _sessionFileReader.GetTree() ?? Enumerable.Empty<SessionTreeItem>();
                AllSessions = new ObservableCollection<SessionTreeItem>(tree);

                // Subscribe to new objects
                SubscribeToPropertyChanges(AllSessions);
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Exception = ex,
                    Title = "WorkspaceSessionViewModel Failed to get session files",
                });

                AllSessions = new ObservableCollection<SessionTreeItem>();
            }

            RaisePropertyChanged(nameof(AllSessions));
        }

        /// <summary>
        /// Asynchronous reload used after imports: reading and both subscription passes run on the
        /// thread pool, while the swap, the ParentFolder rebuild and the notification happen
        /// between those awaits.
        /// </summary>
        private async Task GetSessionFilesAsync()
        {
            try
            {
                var oldSessions = AllSessions;

                // Get new tree on background thread
                var tree = await Task.Run(() =>
                {
                    var result = _sessionFileReader.GetTree() ?? Enumerable.Empty<SessionTreeItem>();
                    return new ObservableCollection<SessionTreeItem>(result);
                });

                // Update collection on UI thread (just the reference, not the full subscription)
                var newSessions = tree;
                AllSessions = newSessions;
                RebuildParentReferences();
                RaisePropertyChanged(nameof(AllSessions));

                // Do subscription in background to avoid blocking UI
                await Task.Run(() =>
                {
                    UnsubscribeFromPropertyChanges(oldSessions);
                    SubscribeToPropertyChanges(newSessions);
                });
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Exception = ex,
                    Title = "WorkspaceSessionViewModel Failed to get session files",
                });

                AllSessions = new ObservableCollection<SessionTreeItem>();
                RaisePropertyChanged(nameof(AllSessions));
            }
        }

        /// <summary>
        /// Tries 'Session', then 'Session (2)' up to 'Session (10000)', returning the first name
        /// IsSessionNameUnique accepts. Example: with 'Session' and 'Session (2)' taken, the result
        /// is 'Session (3)'. Only when all of them are taken does it append the current time in the
        /// pattern yyyyMMddHHmmssfff.
        /// </summary>
        private string GenerateUniqueSessionName()
        {
            const string baseName = "Session";
            if (IsSessionNameUnique(baseName))
                return baseName;

            for (int i = 2; i <= 10000; i++)
            {
                var candidate = string.Format("{0} ({1})", baseName, i);
                if (IsSessionNameUnique(candidate))
                    return candidate;
            }

            // Absolute fallback: use timestamp
            return string.Format("{0} ({1:yyyyMMddHHmmssfff})", baseName, DateTime.Now);
        }

        /// <summary>
        /// Each device from both supervisors becomes an entry keyed by its normalized rack location
        /// and position, and any key shared by more than one entry is a conflict. Tuple grouping
        /// treats two nulls as equal, so devices lacking both values collide too. Example: devices
        /// 'A' and 'B' both at 03/07 produce the line "'A', 'B' all share rack 03/07."
        /// </summary>
        private bool TryValidateRackPositionsAreUnique(out string error)
        {
            var entries = new List<(string RackLocation, string RackPosition, string DeviceName, bool IsDefault)>();

            if (_supervisors?.Virtual != null)
            {
                foreach (var device in _supervisors.Virtual.DevicesCopy)
                    AddRackPositionEntry(device, entries);
            }

            if (_supervisors?.Physical != null)
            {
                foreach (var device in _supervisors.Physical.DevicesCopy)
                    AddRackPositionEntry(device, entries);
            }

            var duplicates = entries
                .GroupBy(entry => (entry.RackLocation, entry.RackPosition))
                .Where(group => group.Count() > 1)
                .ToList();

            if (duplicates.Count == 0)
            {
                error = null;
                return true;
            }

            var messageLines = new List<string>
            {
                "Cannot save: each device must occupy a unique rack location and position."
            };

            foreach (var group in duplicates)
            {
                // Each conflict adds one indented line listing its devices in quotes; when every
                // entry in the group is marked default, the line says no rack is assigned instead
                // of naming a shared rack.
                var deviceList = string.Join(", ", group.Select(e => $"'{e.DeviceName}'"));
                var allDefault = group.All(e => e.IsDefault);

                if (allDefault)
                    messageLines.Add($"  {deviceList} have no rack assigned. Assign each to a unique rack/position before saving.");
                else
                    messageLines.Add($"  {deviceList} all share rack {group.Key.RackLocation}/{group.Key.RackPosition}.");
            }

            error = string.Join("\n", messageLines);
            return false;
        }

        /// <summary>
        /// Null devices are skipped. The display name falls back from the layout's device name to
        /// the OEM model name and then to 'model ModelNo.InterfaceNo', so Trim always has a string.
        /// IsDefault is true when RackFormatter treats either the location or the position as a
        /// default value.
        /// </summary>
        private static void AddRackPositionEntry(IDevice device,
            List<(string RackLocation, string RackPosition, string DeviceName, bool IsDefault)> entries)
        {
            if (device == null) return;

            var rackLocation = device.Layout?.RackLocation?.Value;
            var position = device.Layout?.RackPosition?.Value;

            var rack = RackFormatter.NormalizeToTwoDigits(rackLocation);
            var rack2 = RackFormatter.NormalizeToTwoDigits(position);

            var displayName = device.Layout?.DeviceName?.Value;
            if (string.IsNullOrWhiteSpace(displayName))
                displayName = device.DeviceInfo?.OemModelName;
            if (string.IsNullOrWhiteSpace(displayName))
                displayName = string.Format("model {0}.{1}", device.DeviceInfo?.ModelNo, device.DeviceInfo?.InterfaceNo);

            var isDefault = RackFormatter.IsDefaultRackLocation(rackLocation) ||
                            RackFormatter.IsDefaultPosition(position);

            entries.Add((rack, rack2, displayName.Trim(), isDefault));
        }

        /// <summary>
        /// Trimmed, case-insensitive comparison against every session at any depth; folder names
        /// are not considered. excludeId lets a session keep its own name while renaming, and with
        /// excludeId null every match counts. A null tree or a blank name counts as unique, so '  '
        /// returns true.
        /// </summary>
        private bool IsSessionNameUnique(string name, Guid? excludeId = null)
        {
            if (AllSessions == null || string.IsNullOrWhiteSpace(name))
                return true;

            var normalizedName = name.Trim();
            return !GetAllSessionModels(AllSessions)
                .Any(s => string.Equals(s.Name?.Trim(), normalizedName, StringComparison.OrdinalIgnoreCase) &&
                          s.Id != excludeId);
        }

        /// <summary>
        /// Lazy depth-first walk that yields sessions in tree order and descends into folders;
        /// folders themselves are not yielded.
        /// </summary>
        private static IEnumerable<SessionModel> GetAllSessionModels(IEnumerable<SessionTreeItem> items)
        {
            if (items == null) yield break;
            foreach (var item in items)
            {
                if (item is SessionModel session)
                    yield return session;
                else if (item is SessionFolder folder)
                {
                    foreach (var child in GetAllSessionModels(folder.Items))
                        yield return child;
                }
            }
        }

        /// <summary>
        /// When the target folder exists in items, only its direct children are searched and null
        /// is returned if none match; a target folder that is not found falls back to the root
        /// level and then all folders depth-first. Names compare exactly.
        /// </summary>
        private SessionModel FindSessionByName(IEnumerable<SessionTreeItem> items, string sessionName, SessionFolder targetFolder)
        {
            if (items == null || string.IsNullOrEmpty(sessionName))
                return null;

            if (targetFolder != null)
            {
                var folder = FindFolderById(items, targetFolder.Id);
                if (folder != null)
                    return folder.Items.OfType<SessionModel>().FirstOrDefault(s => s.Name == sessionName);
            }

            var sessionInList = items.OfType<SessionModel>().FirstOrDefault(s => s.Name == sessionName);
            if (sessionInList != null)
                return sessionInList;

            foreach (var folder in items.OfType<SessionFolder>())
            {
                var found = FindSessionByNameRecursive(folder, sessionName);
                if (found != null)
                    return found;
            }

            return null;
        }

        /// <summary>
        /// Direct children are checked before any subfolder, then subfolders depth-first in order.
        /// </summary>
        private SessionModel FindSessionByNameRecursive(SessionFolder folder, string sessionName)
        {
            var session = folder.Items.OfType<SessionModel>().FirstOrDefault(s => s.Name == sessionName);
            if (session != null)
                return session;

            foreach (var subFolder in folder.Items.OfType<SessionFolder>())
            {
                var found = FindSessionByNameRecursive(subFolder, sessionName);
                if (found != null)
                    return found;
            }

            return null;
        }

        /// <summary>
        /// Pre-order depth-first search by Id; only folders are inspected, and null comes back when
        /// no folder matches.
        /// </summary>
        private SessionFolder FindFolderById(IEnumerable<SessionTreeItem> items, Guid folderId)
        {
            foreach (var item in items)
            {
                if (item is SessionFolder folder)
                {
                    if (folder.Id == folderId)
                        return folder;
                    var foundInChildren = FindFolderById(folder.Items, folderId);
                    if (foundInChildren != null)
                        return foundInChildren;
                }
            }
            return null;
        }

        // Subscribe to PropertyChanged events on all sessions
        private void SubscribeToPropertyChanges(IEnumerable<SessionTreeItem> items)
        {
            // Each session also gets a ValidateNameFunc bound to its own Id, so renaming 'Mix' to
            // 'mix' is accepted for that session while a different session already named 'mix'
            // would make it fail.
            if (items == null) return;

            foreach (var item in items)
            {
                item.PropertyChanged += SessionTreeItem_PropertyChanged;

                if (item is SessionModel session)
                    session.ValidateNameFunc = name => IsSessionNameUnique(name, session.Id);

                if (item is SessionFolder folder)
                    SubscribeToPropertyChanges(folder.Items);
            }
        }

        // Unsubscribe from PropertyChanged events
        private void UnsubscribeFromPropertyChanges(IEnumerable<SessionTreeItem> items)
        {
            // Mirrors SubscribeToPropertyChanges, detaching the rename handler and clearing
            // ValidateNameFunc so the old tree no longer calls back into this view model.
            if (items == null) return;

            foreach (var item in items)
            {
                item.PropertyChanged -= SessionTreeItem_PropertyChanged;

                if (item is SessionModel session)
                    session.ValidateNameFunc = null;

                if (item is SessionFolder folder)
                    UnsubscribeFromPropertyChanges(folder.Items);
            }
        }

        /// <summary>
        /// Only Name changes are persisted, through the writer's Update; other property changes are
        /// ignored.
        /// </summary>
        private void SessionTreeItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SessionTreeItem.Name) &&
                sender is SessionTreeItem item)
            {
                _sessionFileWriter.Update(item);
            }
        }

        #region IDragSource Implementation

        /// <summary>
        /// Any tree item can be dragged; its payload is the item itself and the only effect offered
        /// is a move.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            if (dragInfo.SourceItem is SessionTreeItem sessionItem)
            {
                dragInfo.Data = sessionItem;
                dragInfo.Effects = DragDropEffects.Move;
            }
        }

        public bool CanStartDrag(IDragInfo dragInfo)
        {
            return dragInfo.SourceItem is SessionTreeItem;
        }

        /// <summary>
        /// The remaining drag-source callbacks do nothing; Drop on the target side performs the
        /// whole move.
        /// </summary>
        public void Dropped(IDropInfo dropInfo)
        {
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        public void DragCancelled()
        {
        }

        public bool TryCatchOccurredException(Exception exception)
        {
            return false; // Let GongSolutions handle the exception
        }

        #endregion

        #region IDropTarget Implementation

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Leaving Effects unset refuses the drop. It is accepted with a highlight onto a folder or
        /// when there is no target item, meaning into the folder or the root, and with an insertion
        /// line before or after a session; a drop onto the item itself or a folder onto its own
        /// descendant is refused.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            var sourceItem = dropInfo.Data as SessionTreeItem;
            var targetItem = dropInfo.TargetItem as SessionTreeItem;

            if (sourceItem == null) return;

            // Can't drop onto itself
            if (sourceItem == targetItem) return;

            // Check if trying to drop a folder onto its own descendant
            // This prevents infinite circular references
            if (sourceItem is SessionFolder sourceFolder && targetItem != null)
            {
                // The descendant test walks the target's ParentFolder chain, so it relies on links
                // rebuilt by RebuildParentReferences.
                if (IsDescendantOf(targetItem, sourceFolder))
                    return;
            }

            // Allow dropping into folders or onto items
            if (targetItem is SessionFolder || targetItem == null)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Move;
            }
            else if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) ||
                     dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem))
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Moves the dragged item: it is removed from its old container first, the new container
        /// and index are worked out from the target, ParentFolder and the folder fields are
        /// updated, and SaveAfterMove persists the affected roots. The self and descendant checks
        /// are made in DragOver.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            var sourceItem = dropInfo.Data as SessionTreeItem;
            var targetItem = dropInfo.TargetItem as SessionTreeItem;

            if (sourceItem == null) return;

            // The old parent is kept for SaveAfterMove, which needs to know where the item came
            // from.
            var oldParent = sourceItem.ParentFolder;

            // Remove from old location
            if (oldParent != null)
            {
                oldParent.Items.Remove(sourceItem);
            }
            else
            {
                AllSessions.Remove(sourceItem);
            }

            // Determine target folder and insertion index
            SessionFolder targetFolder = null;
            // -1 means append; a drop onto a folder keeps it, so the item goes to the end of that
            // folder.
            int insertIndex = -1;

            if (targetItem is SessionFolder folder)
            {
                // Dropping onto a folder
                targetFolder = folder;
            }
            else if (targetItem is SessionTreeItem treeItem)
            {
                // Dropping adjacent to an item
                targetFolder = treeItem.ParentFolder;

                if (targetFolder != null)
                {
                    // Same computation inside the target's folder: the index is taken after the
                    // removal above, moved past the target for an after-drop and clamped to
                    // 0..Count.
                    insertIndex = targetFolder.Items.IndexOf(treeItem);

                    if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem))
                        insertIndex++;

                    // Ensure insertIndex is valid
                    insertIndex = System.Math.Max(0, System.Math.Min(insertIndex, targetFolder.Items.Count));
                }
                else
                {
                    // Example: root items [A, B, C], A dropped after C. The removal leaves [B, C],
                    // IndexOf(C) is 1, AfterTargetItem makes it 2, the clamp keeps 2, and because
                    // 2 is not below Count 2, A is appended, giving [B, C, A].
                    insertIndex = AllSessions.IndexOf(treeItem);
                    if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem))
                        insertIndex++;
                    insertIndex = System.Math.Max(0, System.Math.Min(insertIndex, AllSessions.Count));
                }
            }

            // Add to new location
            if (targetFolder != null)
            {
                // The item takes the target folder as its parent; a moved folder also drops its
                // root flag and records the parent Id.
                sourceItem.ParentFolder = targetFolder;

                // Update ParentFolderId for folders
                if (sourceItem is SessionFolder sourceFolder)
                {
                    sourceFolder.IsRootFolder = false;
                    sourceFolder.ParentFolderId = targetFolder.Id;
                }

                // An index equal to Count is appended instead of inserted.
                if (insertIndex >= 0 && insertIndex < targetFolder.Items.Count)
                    targetFolder.Items.Insert(insertIndex, sourceItem);
                else
                    targetFolder.Items.Add(sourceItem);
            }
            else
            {
                // Moving to the root clears the parent; a moved folder becomes a root folder with
                // ParentFolderId set to Guid.Empty.
                sourceItem.ParentFolder = null;

                // Update ParentFolderId for folders
                if (sourceItem is SessionFolder sourceFolder)
                {
                    sourceFolder.IsRootFolder = true;
                    sourceFolder.ParentFolderId = Guid.Empty;
                }

                if (insertIndex >= 0 && insertIndex < AllSessions.Count)
                    AllSessions.Insert(insertIndex, sourceItem);
                else
                    AllSessions.Add(sourceItem);
            }

            // Save to disk after move operation
            SaveAfterMove(sourceItem, oldParent, targetFolder);

            RaisePropertyChanged(nameof(AllSessions));
        }

        /// <summary>
        /// Walks up from the item's parent; the item itself is not compared, so a folder is not its
        /// own descendant here, and DragOver checks that case separately.
        /// </summary>
        private bool IsDescendantOf(SessionTreeItem item, SessionFolder potentialAncestor)
        {
            var current = item.ParentFolder;
            while (current != null)
            {
                if (current == potentialAncestor)
                    return true;
                current = current.ParentFolder;
            }
            return false;
        }

        /// <summary>
        /// Saves affected folders and sessions to disk after move operation
        /// </summary>
        private void SaveAfterMove(SessionTreeItem movedItem, SessionFolder oldParent, SessionFolder newParent)
        {
            // Nested items are written as part of their root folder, so each branch rewrites the
            // old and new roots as needed. The roots are looked up after the move, and oldParent
            // still links to its own chain, so the old root is found from it.
            SessionFolder oldRootFolder = oldParent != null ? GetRootFolder(oldParent) : null;
            SessionFolder newRootFolder = newParent != null ? GetRootFolder(newParent) : null;

            // Save the moved item if it's a session
            if (movedItem is SessionModel session)
            {
                if (oldParent == null && newParent != null)
                {
                    // Moving from the root to a folder
                    _sessionFileWriter.RemoveFromRoot(session.Id);

                    // Save new parent folder (contains the new file)
                    _sessionFileWriter.Save(newRootFolder);
                }
                else if (oldParent != null && newParent == null)
                {
                    // Moving from a folder to the root
                    _sessionFileWriter.Save(oldRootFolder);
                    // After the old root folder is rewritten without it, the session is written as
                    // its own root entry.
                    _sessionFileWriter.SaveToRoot(session);
                }
                else if (oldParent != null && newParent != null)
                {
                    // Moving from a folder to another folder
                    _sessionFileWriter.Save(oldRootFolder);

                    // Save new parent folder if different from old
                    if (newRootFolder != oldRootFolder)
                        _sessionFileWriter.Save(newRootFolder);
                }
                else
                {
                    // Moving within the root - just update
                    _sessionFileWriter.Update(session);
                }
            }
            else if (movedItem is SessionFolder folder)
            {
                if (oldParent == null && newParent != null)
                {
                    // Moving from the root to a folder
                    _sessionFileWriter.RemoveFromRoot(folder.Id);

                    // Save new parent folder (contains the new folder)
                    _sessionFileWriter.Save(newRootFolder);
                }
                else if (oldParent != null && newParent == null)
                {
                    // Moving from a folder to the root
                    _sessionFileWriter.Save(oldRootFolder);

                    // The moved folder, now a root folder, is written on its own after its old
                    // root is rewritten without it.
                    _sessionFileWriter.Save(folder);
                }
                else if (oldParent != null && newParent != null)
                {
                    // Moving from a folder to another folder
                    _sessionFileWriter.Save(oldRootFolder);

                    // Save new parent folder if different from old
                    if (newRootFolder != oldRootFolder)
                        _sessionFileWriter.Save(newRootFolder);
                }
                else
                {
                    // Moving within the root - just save the folder
                    _sessionFileWriter.Save(folder);
                }
            }
        }

        /// <summary>
        /// Climbs ParentFolder links to the nearest folder flagged IsRootFolder; returns null for a
        /// null folder or when the chain ends without such a flag.
        /// </summary>
        private SessionFolder GetRootFolder(SessionFolder folder)
        {
            if (folder == null) return null;

            SessionFolder current = folder;
            while (current != null && !current.IsRootFolder)
            {
                current = current.ParentFolder;
            }
            return current;
        }

        /// <summary>
        /// Runs once because of _disposed: detaches the tree and device handlers and the browse
        /// view's PropertyChanged handler, then disposes both child view models and the injected
        /// _groupies and _contribution.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                UnsubscribeFromPropertyChanges(AllSessions);
                UnsubscribeFromDeviceEvents();
                _sessionBrowseViewModel.PropertyChanged -= SessionBrowseViewModel_PropertyChanged;
                _matchingViewModel?.Dispose();
                _sessionBrowseViewModel?.Dispose();
                _groupies?.Dispose();
                _contribution?.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// Only the disposing path exists and there is no finalizer, so the cleanup runs only when
        /// Dispose is called.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
