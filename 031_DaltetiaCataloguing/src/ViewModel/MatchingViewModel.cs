/*
 * Keeps one list of live device view models, physical and virtual, fed by the attached
 * supervisors, and one list of devices from the selected session file, and groups both into rows
 * keyed by normalized rack location. Supervisor events add or remove view models in _devices. Its
 * CollectionChanged handler then places them in rows and subscribes to each device's rack location
 * and position changes, so a moved device follows into another row. Loading a session applies
 * database files and rack names, then applies every session device clone at once to the device at
 * the same normalized location and position, optionally creating a virtual device when the slot is
 * empty. Each physical apply is followed by a stability wait and a validation whose progress and
 * result appear on the row's match status. Two locks guard the device list and the row list, and
 * both are registered with WPF collection synchronization so bindings can read them while other
 * threads change them.
 */
using Prism.Mvvm;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Daltetia.Branding;
using Daltetia.Cataloguing.Converters;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Comparison;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.Providers.Groups;
using Daltetia.IO;
using Daltetia.Security;
using Daltetia.Session;

namespace Daltetia.Cataloguing.ViewModel
{
    /// <summary>
    /// The Shared creation policy makes the MEF container hand the same instance to every importer,
    /// so the rows, pending applies and load state held here are shared by all of them.
    /// </summary>
    [Export(typeof(MatchingViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class MatchingViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Every physical and virtual device view model currently known; guarded by _devicesLock,
        /// and each add or remove is mirrored into _matchedLocationRows by
        /// _devices_CollectionChanged.
        /// </summary>
        private readonly ObservableCollection<SessionFileDeviceViewModelBase> _devices;
        private readonly DelegateCommand _loadFileCommand;
        private readonly DelegateCommand _requestCancelLoadCommand;
        private readonly DelegateCommand _confirmCancelLoadCommand;
        private readonly DelegateCommand _dismissCancelWarningCommand;
        private readonly DelegateCommand _startCommand;
        private readonly DelegateCommand<VirtualSessionFileDeviceViewModel> _removeVirtualDeviceCommand;
        private readonly DelegateCommand<RenameRackLocationArgs> _renameWholeRackLocationCommand;
        /// <summary>
        /// Devices read from the selected session file; its CollectionChanged handler wraps each
        /// one and places it in the row for its normalized rack location.
        /// </summary>
        private readonly ObservableCollection<DeviceInfoState> _sessionFileDevices = new ObservableCollection<DeviceInfoState>();
        /// <summary>
        /// One row per normalized rack location, holding live devices and session-file devices side
        /// by side; guarded by _matchedLocationRowsLock.
        /// </summary>
        private readonly ObservableCollection<MatchedDeviceLocationRow> _matchedLocationRows = new ObservableCollection<MatchedDeviceLocationRow>();
        /// <summary>
        /// Every export created from this factory is kept in _physicalDeviceExports so Dispose can
        /// release it.
        /// </summary>
        private ExportFactory<PhysicalSessionFileDeviceViewModel> _physicalDeviceViewModelFactory;
        private readonly WorkspaceSessionViewModel _workspaceSessionViewModel;
        private readonly AttachedDeviceSupervisors _supervisors;
        private readonly DialogProvider _dialogProvider;
        private ISessionDeviceUpdateFactory _deviceSessionUpdateAdapterFactoryProvider;
        private readonly IDeviceSessionProvider _deviceSessionCloneProvider;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Rack location names from the session file; rows get this dictionary when created and
        /// again through UpdateRackLocationNameMap, while SessionFileSelected replaces it with a
        /// new instance instead of editing it.
        /// </summary>
        private Dictionary<string, string> _sessionFileRackLocationNameMap = new Dictionary<string, string>();
        private bool _disposed;

        private IDatabaseAggregator _databaseGatherer;
        private ISessionFileReader _sessionFileReader;

        private bool _canLoadSessionFile;
        private bool _isLoadingSession;
        private bool _isCancelWarningVisible;
        /// <summary>
        /// Created for each load in LoadFile, cancelled by the confirm-cancel command, then
        /// disposed and set to null when the load finishes.
        /// </summary>
        private CancellationTokenSource _loadCts;
        private bool _autoCreateVirtualDevices;
        private bool _autoDeleteVirtualDevices;
        private bool _hideVirtualDevicesWhileMatching;
        private bool _applyNetworkConfig;
        private bool _applyPresets;
        private bool _applySnapshots;
        private readonly RackLocationNameMapProvider _rackLocationNameMapProvider;
        private readonly IRackPositionCoordinator _rackPositionCoordinator;
        private readonly ISessionValidationProvider _sessionValidationProvider;
        private readonly ISessionDeviceGroupsApplier _sessionGroups;
        private readonly IDriveModuleSessionInfoProvider _driveModuleSessionInfoProvider;
        private readonly object _devicesLock = new object();
        private readonly object _matchedLocationRowsLock = new object();
        private DateTime _lastActivationTime = DateTime.Now;
        /// <summary>
        /// Session clones waiting for a virtual device to appear, keyed by normalized rack location
        /// followed by normalized rack position; VirtualSupervisor_NewDeviceFound removes and
        /// applies the entry for the device's slot.
        /// </summary>
        private ConcurrentDictionary<string, SessionDevice> _devicesClonesToApply;
        /// <summary>
        /// Completion sources under the same slot key; CreateAndAwaitVirtualDeviceApplyAsync waits
        /// on them and VirtualSupervisor_NewDeviceFound completes them once the apply has run.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> _pendingVirtualApplies = new ConcurrentDictionary<string, TaskCompletionSource<bool>>();

        /// <summary>
        /// Imported by MEF; stores the dependencies, sets up cross-thread collection access and
        /// commands, and attaches to the device supervisors now or once they become available.
        /// </summary>
        [ImportingConstructor]
        internal MatchingViewModel(IEventAggregator eventAggregator,
            AttachedDeviceSupervisors supervisors,
            ExportFactory<PhysicalSessionFileDeviceViewModel> physicalDeviceViewModelFactory,
            WorkspaceSessionViewModel workspaceSessionViewModel,
            IDatabaseAggregator gatherer,
            ISessionFileReader sessionFileReader,
            ISessionDeviceUpdateFactory deviceSessionUpdateAdapterFactoryProvider,
            IDeviceSessionProvider deviceSessionCloneProvider,
            RackLocationNameMapProvider rackLocationNameMapProvider,
            IRackPositionCoordinator rackPositionCoordinator,
            ISessionValidationProvider sessionValidationProvider,
            IDriveModuleSessionInfoProvider driveModuleSessionInfoProvider,
            DialogProvider dialogProvider,
            ISessionDeviceGroupsApplier sessionGroups)
        {
            _dialogProvider = dialogProvider;
            _sessionGroups = sessionGroups;
            _databaseGatherer = gatherer;
            _sessionFileReader = sessionFileReader;
            _eventAggregator = eventAggregator;
            _physicalDeviceViewModelFactory = physicalDeviceViewModelFactory;
            _workspaceSessionViewModel = workspaceSessionViewModel;
            _supervisors = supervisors;
            _rackLocationNameMapProvider = rackLocationNameMapProvider;
            _rackPositionCoordinator = rackPositionCoordinator;
            _sessionValidationProvider = sessionValidationProvider;
            _driveModuleSessionInfoProvider = driveModuleSessionInfoProvider;
            _devicesClonesToApply = new ConcurrentDictionary<string, SessionDevice>();
            _devices = new ObservableCollection<SessionFileDeviceViewModelBase>();

            // Synchronize collection access across threads
            BindingOperations.EnableCollectionSynchronization(_devices, _devicesLock);
            BindingOperations.EnableCollectionSynchronization(_matchedLocationRows, _matchedLocationRowsLock);

            _loadFileCommand = new DelegateCommand(LoadFile);
            // Requesting a cancel only shows the warning; the load is cancelled when the user
            // confirms.
            _requestCancelLoadCommand = new DelegateCommand(() => IsCancelWarningVisible = true);
            _confirmCancelLoadCommand = new DelegateCommand(() =>
            {
                // _loadCts is null outside a load, so confirming when nothing is loading only
                // hides the warning.
                _loadCts?.Cancel();
                IsCancelWarningVisible = false;
            });
            _dismissCancelWarningCommand = new DelegateCommand(() => IsCancelWarningVisible = false);

            // LiveDevices is the default view over _devices, so any sorting or filtering the UI
            // applies to that view acts on this list.
            LiveDevices = CollectionViewSource.GetDefaultView(_devices);

            _deviceSessionUpdateAdapterFactoryProvider = deviceSessionUpdateAdapterFactoryProvider;
            _sessionFileDevices.CollectionChanged += _sessionFileDevices_CollectionChanged;
            _devices.CollectionChanged += _devices_CollectionChanged;

            // Subscribe first, then attach at once if the virtual supervisor already exists;
            // otherwise AttachToSupervisor runs from AvailabilityChanged, and it removes this
            // handler so attaching happens only once.
            _supervisors.AvailabilityChanged += Supervisors_AvailabilityChanged;
            if (_supervisors.Virtual != null)
            {
                _supervisors.AvailabilityChanged -= Supervisors_AvailabilityChanged;
                AttachToSupervisor();
            }

            // Terminating the device does not remove its view model here; that happens when the
            // virtual supervisor raises TerminateDevice.
            _removeVirtualDeviceCommand = new DelegateCommand<VirtualSessionFileDeviceViewModel>(vm => vm.Device.Terminate());
            _renameWholeRackLocationCommand = new DelegateCommand<RenameRackLocationArgs>(RenameWholeRackLocation);
            _deviceSessionCloneProvider = deviceSessionCloneProvider;
        }

        public ICommand StartCommand => _startCommand;
        public ICollectionView LiveDevices { get; }

        /// <summary>
        /// Groups the added or removed view models by normalized rack location and hands them to
        /// AddLiveDevices or RemoveLiveDevices. A Reset, as raised by Clear, carries neither
        /// NewItems nor OldItems, so it leaves the rows untouched.
        /// </summary>
        private void _devices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                Dictionary<string, List<SessionFileDeviceViewModelBase>> newItemsByRackLocation = e.NewItems.OfType<SessionFileDeviceViewModelBase>().GroupBy(c => RackFormatter.NormalizeToTwoDigits(c.RackLocation)).ToDictionary(c => c.Key, c=> c.ToList());
                AddLiveDevices(newItemsByRackLocation);
            }
            if (e.OldItems != null)
            {
                Dictionary<string, List<SessionFileDeviceViewModelBase>> oldItemsByRackLocation = e.OldItems.OfType<SessionFileDeviceViewModelBase>().GroupBy(c => RackFormatter.NormalizeToTwoDigits(c.RackLocation)).ToDictionary(c => c.Key, c => c.ToList());
                RemoveLiveDevices(oldItemsByRackLocation);
            }
        }

        /// <summary>
        /// For each location, finds the row with that normalized key or creates and appends one,
        /// adds the view models, and subscribes to each device's layout location and position
        /// changes. The row receives a lambda rather than the flag's value, so it always reads the
        /// current HideVirtualDevicesWhileMatching.
        /// </summary>
        private void AddLiveDevices(Dictionary<string, List<SessionFileDeviceViewModelBase>> newItemsByRackLocation)
        {
            lock (_matchedLocationRowsLock)
            {
                foreach (var item in newItemsByRackLocation)
                {
                    var normalizedKey = RackFormatter.NormalizeToTwoDigits(item.Key);
                    var containerRow = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == normalizedKey);
                    // default is null for this reference type, so this is true when no row has the
                    // location yet.
                    if (containerRow == default)
                    {
                        containerRow = new MatchedDeviceLocationRow(item.Key, _sessionFileRackLocationNameMap, _rackLocationNameMapProvider, _rackPositionCoordinator, () => HideVirtualDevicesWhileMatching);
                        _matchedLocationRows.Add(containerRow);
                    }
                    containerRow.Add(item.Value);
                    item.Value.ForEach(c =>
                    {
                        // These subscriptions let a layout edit move or refresh the device's row;
                        // RemoveLiveDevices unsubscribes the same handlers, keeping one
                        // subscription per device while it sits in a row.
                        if (c.Device.Layout.RackLocation != null)
                        {
                            c.Device.Layout.RackLocation.PropertyChanged += RackLocationUpdate;
                        }

                        if (c.Device.Layout.RackPosition != null)
                        {
                            c.Device.Layout.RackPosition.PropertyChanged += RackPositionUpdate;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// A position change keeps the device in its row, so only that row's match status is
        /// recomputed.
        /// </summary>
        private void RackPositionUpdate(object sender, PropertyChangedEventArgs e)
        {
            if (sender is DeviceIdRackPosition deviceRackPosition && deviceRackPosition.Device is IDevice device)
            {
                lock (_matchedLocationRowsLock)
                {
                    var matchedLocation = _matchedLocationRows.FirstOrDefault(c => c.ContainsLiveDevice(device));
                    matchedLocation?.RefreshMatchStatus();
                }
            }
        }

        /// <summary>
        /// A rack location change may put the device in another row, which DeviceRackUpdate
        /// handles.
        /// </summary>
        private void RackLocationUpdate(object sender, PropertyChangedEventArgs e)
        {
            if (sender is DeviceIdRackLocation deviceRackLocation && deviceRackLocation.Device is IDevice device)
            {
                DeviceRackUpdate(device);
            }
        }

        /// <summary>
        /// Finds the device's view model across all rows, compares the normalized new location with
        /// the location of the row that holds it, and when they differ moves it by removing it from
        /// the old row and adding it to the new one. Remove and Add take the same lock again, which
        /// C# lock allows on one thread, and they unsubscribe and resubscribe the layout handlers,
        /// so the device ends with one subscription.
        /// </summary>
        private void DeviceRackUpdate(IDevice device)
        {
            lock (_matchedLocationRowsLock)
            {
                var deviceVm = _matchedLocationRows.SelectMany(c => c.GetLiveDevices(device)).FirstOrDefault();
                // A device with no view model in any row, or with no rack location, is left alone.
                if (deviceVm == null) return;

                var newLocation = device.Layout.RackLocation;
                if (newLocation == null) return;

                var normalizedNewLocation = RackFormatter.NormalizeToTwoDigits(newLocation.Value);
                var deviceList = new List<SessionFileDeviceViewModelBase>{deviceVm};

                var currentLocation = _matchedLocationRows.FirstOrDefault(c => c.ContainsLiveDevice(device))?.RackLocation;

                // Equal locations mean the row is already correct, so nothing is moved.
                if(currentLocation == normalizedNewLocation) return;
                var currentRow = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == currentLocation);

                // Removing before adding lets RemoveLiveDevices drop and dispose the old row when
                // this was its last device.
                RemoveLiveDevices(new Dictionary<string, List<SessionFileDeviceViewModelBase>> { { currentLocation, deviceList}});
                AddLiveDevices(new Dictionary<string, List<SessionFileDeviceViewModelBase>> { { normalizedNewLocation, deviceList }});
                
                // The old row may have been removed and disposed just above, so its binding is
                // refreshed only if it still exists.
                if(currentRow != null && _matchedLocationRows.Contains(currentRow) )
                {
                    currentRow.RefreshRackLocationBinding();
                }
            }
        }

        /// <summary>
        /// Detaches the layout handlers from each given view model, removes it from its location's
        /// row, and collects rows that report IsEmpty. Those rows are removed from the collection
        /// and disposed after all locations are processed. A location without a row is skipped.
        /// </summary>
        private void RemoveLiveDevices(Dictionary<string, List<SessionFileDeviceViewModelBase>> oldItemsByRackLocation)
        {
            lock (_matchedLocationRowsLock)
            {
                List<MatchedDeviceLocationRow> rowsToRemove = new List<MatchedDeviceLocationRow>();

                foreach (var oldItem in oldItemsByRackLocation)
                {
                    var normalizedKey = RackFormatter.NormalizeToTwoDigits(oldItem.Key);
                    var existingContainerRow = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == normalizedKey);
                    if (existingContainerRow != default)
                    {
                        oldItem.Value.ToList().ForEach(c =>
                        {
                            if (c.Device.Layout.RackLocation != null)
                            {
                                c.Device.Layout.RackLocation.PropertyChanged -= RackLocationUpdate;
                            }

                            if (c.Device.Layout.RackPosition != null)
                            {
                                c.Device.Layout.RackPosition.PropertyChanged -= RackPositionUpdate;
                            }

                            existingContainerRow.Remove(c);
                        });

                        if (existingContainerRow.IsEmpty)
                        {
                            rowsToRemove.Add(existingContainerRow);
                        }
                    }
                }

                foreach (var row in rowsToRemove)
                {
                    _matchedLocationRows.Remove(row);
                    row.Dispose();
                }
            }
        }

        /// <summary>
        /// Mirrors session-file device changes into the rows. A Reset, as raised by Clear in
        /// SessionFileDevices, empties the session-file part of every row and keeps the rows and
        /// their live devices. Added items are wrapped in SessionFileDeviceViewModel and put in the
        /// row for their normalized rack location, creating the row when needed. Removed items are
        /// taken out of their row. Every row touched gets the current name map afterwards.
        /// </summary>
        private void _sessionFileDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                lock (_matchedLocationRowsLock)
                {
                    foreach (var location in _matchedLocationRows)
                    {
                        location.ClearSessionFileDevices();
                    }
                }
            }
            else
            {
                HashSet<MatchedDeviceLocationRow> affectedVms = new HashSet<MatchedDeviceLocationRow>();

                if (e.NewItems != null)
                {
                    try
                    {
                        // Items whose SourceInfo or SourceInfo.RackLocation is null are dropped
                        // here and never appear in any row.
                        Dictionary<string, List<DeviceInfoState>> newItemsByRackLocation = e.NewItems
                            .OfType<DeviceInfoState>()
                            .Where(c => c.SourceInfo?.RackLocation != null)
                            .GroupBy(c => RackFormatter.NormalizeToTwoDigits(c.SourceInfo.RackLocation))
                            .ToDictionary(c => c.Key, c => c.ToList());
                        lock (_matchedLocationRowsLock)
                        {
                            foreach (var item in newItemsByRackLocation)
                            {
                                var normalizedKey = RackFormatter.NormalizeToTwoDigits(item.Key);
                                var containerRow = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == normalizedKey);
                                if (containerRow == default)
                                {
                                    containerRow = new MatchedDeviceLocationRow(item.Key, _sessionFileRackLocationNameMap, _rackLocationNameMapProvider, _rackPositionCoordinator, () => HideVirtualDevicesWhileMatching);
                                    _matchedLocationRows.Add(containerRow);
                                }
                                containerRow.Add(item.Value.Select(c => (SessionFileFileViewModelBase)new SessionFileDeviceViewModel(c)).ToList());
                                affectedVms.Add(containerRow);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // The failure is logged and then rethrown, so the collection change that
                        // raised this event also fails for its caller.
                        _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                        {
                            Title = "Session Load Exception",
                            Details = $"Exception loading session file devices",
                            Exception = exception
                        });
                        throw;
                    }
                }

                if (e.OldItems != null)
                {
                    Dictionary<string, List<DeviceInfoState>> oldItemsByRackLocation = e.OldItems.OfType<DeviceInfoState>().Where(c=> c.SourceInfo?.RackLocation != null).GroupBy(c => RackFormatter.NormalizeToTwoDigits(c.SourceInfo.RackLocation)).ToDictionary(c => c.Key, c => c.ToList());
                    foreach (var oldItem in oldItemsByRackLocation)
                    {
                        var normalizedKey = RackFormatter.NormalizeToTwoDigits(oldItem.Key);
                        var existingContainerRow = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == normalizedKey);
                        if (existingContainerRow != default)
                        {
                            // A fresh wrapper around the old item is passed, so the row has to
                            // recognise it by something other than the wrapper instance.
                            oldItem.Value.ToList().ForEach(item => existingContainerRow.Remove(new SessionFileDeviceViewModel(item)));
                            affectedVms.Add(existingContainerRow);
                        }
                    }
                }

                // Runs after both the add and remove passes, so each affected row sees the name
                // map once.
                foreach (var vm in affectedVms)
                {
                    vm.UpdateRackLocationNameMap(_sessionFileRackLocationNameMap);
                }
            }
        }

        public ICommand LoadFileCommand => _loadFileCommand;
        public ICommand RequestCancelLoadCommand => _requestCancelLoadCommand;
        public ICommand ConfirmCancelLoadCommand => _confirmCancelLoadCommand;
        public ICommand DismissCancelWarningCommand => _dismissCancelWarningCommand;

        public ICommand RenameWholeRackLocationCommand => _renameWholeRackLocationCommand;
        public ObservableCollection<DeviceInfoState> SessionFileDevices => _sessionFileDevices;
        public ObservableCollection<MatchedDeviceLocationRow> MatchedLocationRows => _matchedLocationRows;

        /// <summary>
        /// CanClickLoadButton is derived from this flag and IsLoadingSession, so a change to either
        /// raises it too.
        /// </summary>
        public bool CanLoadSessionFile { get => _canLoadSessionFile; set { if (SetProperty(ref _canLoadSessionFile, value)) { RaisePropertyChanged(nameof(CanClickLoadButton)); } } }
        public bool IsLoadingSession { get => _isLoadingSession; set { if (SetProperty(ref _isLoadingSession, value)) { RaisePropertyChanged(nameof(CanClickLoadButton)); } } }
        public bool IsCancelWarningVisible { get => _isCancelWarningVisible; set => SetProperty(ref _isCancelWarningVisible, value); }
        /// <summary>
        /// For example, a selected session with no load running gives true; the same selection
        /// while loading gives false.
        /// </summary>
        public bool CanClickLoadButton => _canLoadSessionFile && !_isLoadingSession;
        public bool AutoCreateVirtualDevices { get => _autoCreateVirtualDevices; set => SetProperty(ref _autoCreateVirtualDevices, value); }
        public bool AutoDeleteVirtualDevices { get => _autoDeleteVirtualDevices; set => SetProperty(ref _autoDeleteVirtualDevices, value); }
        /// <summary>
        /// Rows read this value through the lambda given at creation; a change also pushes an
        /// immediate refresh to every row.
        /// </summary>
        public bool HideVirtualDevicesWhileMatching
        {
            get => _hideVirtualDevicesWhileMatching;
            set
            {
                if (SetProperty(ref _hideVirtualDevicesWhileMatching, value))
                {
                    RefreshVirtualDeviceVisibility();
                }
            }
        }

        private void RefreshVirtualDeviceVisibility()
        {
            lock (_matchedLocationRowsLock)
            {
                foreach (var row in _matchedLocationRows)
                {
                    row.RefreshVirtualDeviceVisibility();
                }
            }
        }

        /// <summary>
        /// Turning the option on does not set the field here; it starts a confirmation dialog and
        /// the field changes only once it is answered. Turning it off takes effect at once.
        /// </summary>
        public bool ApplyNetworkConfig
        {
            get => _applyNetworkConfig;
            set
            {
                if (_applyNetworkConfig == value) return;
                if (value)
                {
                    _ = ConfirmAndApplyNetworkConfigAsync();
                }
                else
                {
                    SetProperty(ref _applyNetworkConfig, false);
                }
            }
        }

        /// <summary>
        /// The dialog's answer decides the flag, and a failure to show it counts as no. The change
        /// is raised even when the value stays false, so a control that was toggled on snaps back
        /// to off after a refusal.
        /// </summary>
        private async Task ConfirmAndApplyNetworkConfigAsync()
        {
            bool confirmed;
            try
            {
                confirmed = await _dialogProvider.ConfirmAsync(
                    "Network Configuration Warning",
                    "WARNING: Enabling this option will apply network configuration (IP address, subnet) from the session file to the devices.\n\n" +
                    "If the session file contains a different IP configuration than your current network, the devices may become unreachable and you may need to reconnect in the network tab or physically access them to restore connectivity.\n\n" +
                    "Are you sure you want to enable this option?");
            }
            catch (Exception ex)
            {
                confirmed = false;
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Title = "Network Configuration Warning",
                    Details = "Failed to confirm applying network configuration",
                    Exception = ex
                });
            }
            _applyNetworkConfig = confirmed;
            RaisePropertyChanged(nameof(ApplyNetworkConfig));
        }

        public bool ApplyPresets { get => _applyPresets; set => SetProperty(ref _applyPresets, value); }
        public bool ApplySnapshots { get => _applySnapshots; set => SetProperty(ref _applySnapshots, value); }

        /// <summary>
        /// Walks the folder tree depth first and sets each item's ParentFolder to the folder that
        /// contains it, recursing into every subfolder.
        /// </summary>
        private void RebuildParentReferences(SessionFolder folder)
        {
            foreach (var item in folder.Items)
            {
                item.ParentFolder = folder;
                if (item is SessionFolder subFolder)
                {
                    RebuildParentReferences(subFolder);
                }
            }
        }

        /// <summary>
        /// Moves every live device whose normalized location equals the row's location to the new
        /// location name. Null arguments, a null row, or a blank name do nothing, and an unchanged
        /// name only refreshes the row's binding.
        /// </summary>
        private void RenameWholeRackLocation(RenameRackLocationArgs args)
        {
            if (args?.Row == null || string.IsNullOrWhiteSpace(args.NewRackLocation)) return;

            if (args.Row is MatchedDeviceLocationRow matchedRow)
            {
                string currentRackLocation = matchedRow.RackLocation;

                // If names are identical, just refresh UI
                if (currentRackLocation == args.NewRackLocation)
                {
                    matchedRow.RefreshRackLocationBinding();
                    return;
                }

                // Only when leaving a default location do devices with default positions receive
                // new positions.
                bool wasDefault = RackFormatter.IsDefaultRackLocation(currentRackLocation);

                List<SessionFileDeviceViewModelBase> devicesToUpdate = new List<SessionFileDeviceViewModelBase>();
                lock (_devicesLock)
                {
                    // The list is copied under the lock, so the devices' rack locations are
                    // changed after the lock has been released.
                    devicesToUpdate = _devices
                        .Where(d => RackFormatter.NormalizeToTwoDigits(d.RackLocation) == RackFormatter.NormalizeToTwoDigits(currentRackLocation))
                        .ToList();
                }

                if (wasDefault)
                {
                    // Position counter only scans the destination rack, not all other racks.
                    // Devices being moved in this batch are excluded before computing nextPosition.
                    int maxExistingPosition;
                    lock (_devicesLock)
                    {
                        // Positions that fail to parse count as 0, and an empty destination gives
                        // 0 through DefaultIfEmpty. Example: the destination holds positions 02
                        // and 05, so the maximum is 5 and numbering starts at 6.
                        maxExistingPosition = _devices
                            .Where(d => RackFormatter.NormalizeToTwoDigits(d.RackLocation) == RackFormatter.NormalizeToTwoDigits(args.NewRackLocation)
                                     && !devicesToUpdate.Contains(d))
                            .Select(d => int.TryParse(RackFormatter.NormalizeToTwoDigits(d.RackPosition), out int val) ? val : 0)
                            .DefaultIfEmpty(0)
                            .Max();
                    }

                    // Max with 1 keeps numbering from starting below 1; an empty destination
                    // starts at 01.
                    int nextPosition = System.Math.Max(1, maxExistingPosition + 1);

                    foreach (var device in devicesToUpdate)
                    {
                        device.RackLocation = args.NewRackLocation;
                        // A device that already has a non-default position keeps it and does not
                        // use up a number; with next position 6, two default-position devices get
                        // 06 and 07.
                        if (RackFormatter.IsDefaultPosition(device.RackPosition))
                        {
                            // D2 pads to at least two digits: 6 becomes 06, while 12 and 123 stay
                            // as they are.
                            device.RackPosition = nextPosition.ToString("D2");
                            nextPosition++;
                        }
                    }
                }
                else
                {
                    foreach (var device in devicesToUpdate)
                    {
                        device.RackLocation = args.NewRackLocation;
                    }
                }

                matchedRow.RefreshRackLocationBinding();
            }
        }

        /// <summary>
        /// Renders a WPF element to PNG bytes. An element that has not been laid out is measured
        /// with unlimited space and arranged so it has a size. It is then drawn through a
        /// VisualBrush into a DrawingVisual sized by ScreenshotPixelSize and rendered at 96 DPI. A
        /// null element or an unusable size gives an empty array.
        /// </summary>
        public static byte[] CaptureElementScreenshot(FrameworkElement element)
        {
            if (element == null) return new byte[0];

            if (element.ActualWidth < 1 || element.ActualHeight < 1)
            {
                element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                element.Arrange(new Rect(element.DesiredSize));
                element.UpdateLayout();
            }

            Rect bounds = new Rect(0, 0, element.ActualWidth, element.ActualHeight);

            var (pixelWidth, pixelHeight) = ScreenshotPixelSize(bounds.Width, bounds.Height);
            if (pixelWidth == 0 || pixelHeight == 0) return new byte[0];

            DrawingVisual vis = new DrawingVisual();
            using (DrawingContext dc = vis.RenderOpen())
            {
                // The absolute Viewbox is the element's own bounds and Stretch.Fill maps it onto
                // the pixel rectangle, so any downscaling to the capped size happens while
                // drawing.
                dc.DrawRectangle(new VisualBrush(element)
                {
                    Viewbox = bounds,
                    ViewboxUnits = BrushMappingMode.Absolute,
                    Stretch = Stretch.Fill
                }, null, new Rect(0, 0, pixelWidth, pixelHeight));
            }

            // At 96 DPI one device-independent unit is one pixel, so the bitmap is exactly the
            // computed pixel size.
            RenderTargetBitmap bmp = new RenderTargetBitmap(
                pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(vis);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));

            using (var ms = new System.IO.MemoryStream())
            {
                encoder.Save(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Upper bound in pixels for the longer side of a captured screenshot.
        /// </summary>
        internal const int MaxScreenshotSide = 1024;

        /// <summary>
        /// Returns (0, 0) for a side below 1, NaN or infinity; the negated comparison also catches
        /// NaN because any comparison with NaN is false. Otherwise it scales down to fit
        /// MaxScreenshotSide and keeps each side at least 1. Example: 2048 by 512 gives scale 0.5
        /// and (1024, 256); 800 by 600 stays (800, 600); 4000 by 1 gives (1024, 1) because the
        /// height floors to 0 and is raised to 1.
        /// </summary>
        internal static (int width, int height) ScreenshotPixelSize(double width, double height)
        {
            if (!(width >= 1)) return (0, 0);
            if (!(height >= 1)) return (0, 0);
            if (double.IsInfinity(width) || double.IsInfinity(height)) return (0, 0);

            double scale = System.Math.Min(1.0, (double)MaxScreenshotSide / System.Math.Max(width, height));
            return (System.Math.Max(1, (int)(width * scale)), System.Math.Max(1, (int)(height * scale)));
        }

        /// <summary>
        /// Enables loading, copies the session's rack name map into a new dictionary, or uses an
        /// empty one when none is set, and replaces the session-file device list. Clear raises a
        /// Reset that empties the session-file side of every row before the new devices are added,
        /// and the row view is refreshed so its sorting and grouping are recomputed.
        /// </summary>
        internal void SessionFileSelected(SessionModel model)
        {
            if (model == null) return;
            CanLoadSessionFile = true;
            _sessionFileRackLocationNameMap = model.RackLocationNameMap?.ToDictionary(c => c.Key, c => c.Value) ?? new Dictionary<string, string>();
            _sessionFileDevices.Clear();
            if (model?.Devices?.Any() ?? false) _sessionFileDevices.AddRange(model.Devices);
            CollectionViewSource.GetDefaultView(_matchedLocationRows).Refresh();
        }

        /// <summary>
        /// ToList starts every apply at once. WhenAll finishes when all have finished and carries
        /// every failure in its Exception, which LoadFile reads.
        /// </summary>
        private Task ApplyDeviceClonesAsync(IEnumerable<SessionDevice> deviceClone, CancellationToken ct)
        {
            var tasks = deviceClone.Select(d => ApplyOneCloneAsync(d, ct)).ToList();
            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Applies one session clone to the device at the same normalized rack location and
        /// position. It shows progress on the row's status, creates a virtual device when the slot
        /// is empty and AutoCreateVirtualDevices is on, and otherwise stops at a differing
        /// architecture. When architectures match, it applies groups and then the session values,
        /// waits for the device to settle and validates. Cancellation is checked between phases,
        /// and a cancelled apply returns without a final status.
        /// </summary>
        private async Task ApplyOneCloneAsync(SessionDevice sessionDeviceClone, CancellationToken ct)
        {
            if (ct.IsCancellationRequested) return;
            var rackLocation = sessionDeviceClone.SourceDeviceInfo.RackLocation;
            var rackPosition = sessionDeviceClone.SourceDeviceInfo.RackPosition;
            var normalizedLocation = RackFormatter.NormalizeToTwoDigits(rackLocation);
            var normalizedPosition = RackFormatter.NormalizeToTwoDigits(rackPosition);

            SessionFileDeviceViewModelBase deviceToLoad;
            lock (_devicesLock)
            {
                deviceToLoad = _devices.FirstOrDefault(i => RackFormatter.NormalizeToTwoDigits(i.RackLocation) == normalizedLocation && RackFormatter.NormalizeToTwoDigits(i.RackPosition) == normalizedPosition);
            }
            var matchedLocation = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == normalizedLocation);
            var matchStatus = matchedLocation?.GetStatusAtPosition(rackPosition);
            ShowMatchStatus(matchStatus);
            
            // No live device at this slot: either create a virtual one and wait for its apply, or
            // hide the progress that was just shown.
            if (deviceToLoad == null)
            {
                if (AutoCreateVirtualDevices)
                {
                    await CreateAndAwaitVirtualDeviceApplyAsync(sessionDeviceClone, normalizedLocation, normalizedPosition, ct);
                }
                else
                {
                    HideMatchStatus(matchStatus);
                }
                return;
            }

            var source = sessionDeviceClone.SourceDeviceInfo;
            var destination = deviceToLoad.Device.DeviceInfo;
            // Both architectures are resolved from model number and declared architecture, and any
            // difference stops the apply before anything is written to the device.
            var sourceArch = DeviceArchitectureResolver.Resolve(source.ModelNo, source.Architecture);
            var destArch = DeviceArchitectureResolver.Resolve(destination.ModelNo, destination.Architecture);
            if (sourceArch != destArch)
            {
                if (matchStatus != null)
                {
                    await SafeGuiInvoker.InvokeAsync(() =>
                    {
                        matchStatus.ShowProgress = false;
                        matchStatus.IsValidating = false;
                        matchStatus.IsValidationResultVisible = true;
                        matchStatus.ValidationStatus = "Incompatible";
                        matchStatus.ValidationLevel = StatusLevel.Error;
                        matchStatus.ValidationTooltip = $"Session device architecture ({sourceArch}) does not match the target device ({destArch}). " +
                                                      "Session data cannot be applied across different device architectures.";
                    });
                }
                return;
            }

            await _sessionGroups.ApplySessionGroupsAsync(deviceToLoad.Device, CloneMembership(sessionDeviceClone), ct);
            if (ct.IsCancellationRequested) return;

            // The adapter receives the preset, snapshot and network flags as they are at this
            // moment, so toggling them later does not change an apply already running.
            var adapter = _deviceSessionUpdateAdapterFactoryProvider.Create(sessionDeviceClone, deviceToLoad.Device, ApplyPresets, ApplySnapshots, ApplyNetworkConfig);
            bool hadApplyErrors = false;
            // Update runs on the UI thread. Progress is a fraction scaled to a percentage, so 0.42
            // shows as 42. A false result only changes the wording of the not-verified message
            // below.
            await SafeGuiInvoker.InvokeAsync(() =>
            {
                var success = adapter.Update(progress =>
                {
                    if (matchStatus != null)
                    {
                        matchStatus.MatchProgress = (int)(progress * 100);
                    }
                });
                hadApplyErrors = !success;
            });
            if (ct.IsCancellationRequested) return;

            // Phase 2: Wait for the device to fully stabilize before validation
            bool stable = await WaitForDeviceStableAsync(deviceToLoad.Device, TimeSpan.FromSeconds(15), ct);
            if (!stable)
            {
                if (matchStatus != null)
                {
                    await SafeGuiInvoker.InvokeAsync(() =>
                    {
                        matchStatus.ShowProgress = false;
                        matchStatus.IsValidating = false;
                        matchStatus.IsValidationResultVisible = true;
                        // Reaching here means the device did not settle in 15 seconds, so the
                        // result is reported as applied but not verified, in caution colour.
                        matchStatus.ValidationStatus = hadApplyErrors ? "Partial apply (not verified)" : "Applied (not verified)";
                        matchStatus.ValidationLevel = StatusLevel.Caution;
                        matchStatus.ValidationTooltip = hadApplyErrors
                            ? "Some values could not be written (session/device mismatch). " +
                              "The device disconnected before the applied values could be verified."
                            : "Values were written to the device but could not be verified. " +
                              "The device disconnected before validation could complete.";
                    });
                }
                return;
            }
            if (ct.IsCancellationRequested) return;

            // Phase 3: Validate the applied configuration
            await ValidateDeviceAfterApplyAsync(sessionDeviceClone, deviceToLoad.Device, matchStatus);
        }

        /// <summary>
        /// Returns the Value of the first ControllerData entity in the clone's state, or null when
        /// there is no state, no entities or no such entity; the groups applier receives it as the
        /// membership data.
        /// </summary>
        private static byte[] CloneMembership(SessionDevice sessionDeviceClone) =>
            sessionDeviceClone.DeviceState?.AllEntities?.OfType<ControllerData>().FirstOrDefault()?.Value;

        /// <summary>
        /// Registers a completion source for the slot before asking for the virtual device, so
        /// VirtualSupervisor_NewDeviceFound can complete it. It then waits up to 30 seconds. On
        /// timeout or cancellation both the waiter and the stored clone are removed, so a device
        /// that appears later gets no session data.
        /// </summary>
        private async Task CreateAndAwaitVirtualDeviceApplyAsync(SessionDevice sessionDeviceClone, string normalizedLocation, string normalizedPosition, CancellationToken ct)
        {
            string key = normalizedLocation + normalizedPosition;
            // RunContinuationsAsynchronously keeps the event handler's TrySetResult from running
            // this method's continuation inline on the handler's thread.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The indexer replaces any earlier waiter for the same slot.
            _pendingVirtualApplies[key] = tcs;

            CreateAndUpdateVirtualDevices(sessionDeviceClone);

            var delayTask = Task.Delay(TimeSpan.FromSeconds(30), ct);
            // When ct is cancelled, delayTask completes as cancelled and WhenAny returns it
            // without throwing, so cancellation takes the same cleanup path as a timeout.
            var completed = await Task.WhenAny(tcs.Task, delayTask);
            if (completed != tcs.Task)
            {
                _pendingVirtualApplies.TryRemove(key, out _);
                _devicesClonesToApply.TryRemove(key, out _);
            }
        }

        /// <summary>
        /// Does nothing without a status to report to. Devices that cannot synchronize entities get
        /// their result hidden instead of validated. Otherwise it resets the status, publishes the
        /// values the apply changed, runs the provider's retrying validation with progress and
        /// retry callbacks, and maps the result through UpdateValidationDisplay. The finally block
        /// always ends the validating state and shows the result area, including after an error.
        /// </summary>
        private async Task ValidateDeviceAfterApplyAsync(SessionDevice sessionDeviceClone, IDevice device, MatchStatusViewModel matchStatus)
        {
            if (matchStatus == null) return;

            if (!(device is IDeviceEntitiesSynchronizable))
            {
                // Skip validation for devices that don't support entity sync
                await SafeGuiInvoker.InvokeAsync(() =>
                {
                    matchStatus.ShowProgress = false;
                    matchStatus.IsValidating = false;
                    matchStatus.IsValidationResultVisible = false;
                });
                return;
            }

            await SafeGuiInvoker.InvokeAsync(() =>
            {
                matchStatus.ShowProgress = false;
                matchStatus.IsValidating = true;
                matchStatus.MatchProgress = 0;
                matchStatus.RetryAttempt = 0;
                matchStatus.RetryMismatchCount = 0;
                matchStatus.ValidationStatus = "Validating...";
                matchStatus.ValidationLevel = StatusLevel.InProgress;
            });

            try
            {
                // The same three flags used for the apply decide which entity groups are compared.
                var validationOptions = new SessionValidationOptions
                {
                    IncludeNetworkConfig = ApplyNetworkConfig,
                    IncludePresets = ApplyPresets,
                    IncludeSnapshots = ApplySnapshots
                };

                var appliedValues = _sessionValidationProvider.GetAlteredEntities(sessionDeviceClone, device, validationOptions);
                await SafeGuiInvoker.InvokeAsync(() => matchStatus.AppliedValues = appliedValues, true, DispatcherPriority.Render);

                var result = await _sessionValidationProvider.ValidateWithRetryAsync(
                    sessionDeviceClone,
                    device,
                    progress =>
                    {
                        // Progress callbacks are posted with BeginInvoke and not awaited, so they
                        // may reach the UI after later updates.
                        Application.Current?.Dispatcher?.BeginInvoke((Action)(() =>
                            matchStatus.MatchProgress = (int)(progress * 100)));
                    },
                    (attempt, mismatchCount) =>
                    {
                        Application.Current?.Dispatcher?.BeginInvoke((Action)(() =>
                        {
                            matchStatus.RetryAttempt = attempt;
                            matchStatus.RetryMismatchCount = mismatchCount;
                            // The total in this text is a fixed 3 and is not read from the
                            // provider.
                            matchStatus.ValidationStatus = $"Retry {attempt}/3 ({mismatchCount} items)";
                            matchStatus.ValidationLevel = StatusLevel.Warning;
                        }));
                    },
                    validationOptions);

                await SafeGuiInvoker.InvokeAsync(() =>
                {
                    matchStatus.ValidationResult = result;
                    UpdateValidationDisplay(matchStatus, result);
                });
            }
            catch (Exception ex)
            {
                // Any validation failure is logged and shown as an error; the finally block below
                // still makes the result visible.
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Title = "Session Validation Failed",
                    Details = ex.Message,
                    Exception = ex
                });
                await SafeGuiInvoker.InvokeAsync(() =>
                {
                    matchStatus.ValidationStatus = "Validation Failed";
                    matchStatus.ValidationLevel = StatusLevel.Error;
                });
            }
            finally
            {
                await SafeGuiInvoker.InvokeAsync(() =>
                {
                    matchStatus.IsValidating = false;
                    matchStatus.IsValidationResultVisible = true;
                    matchStatus.RetryAttempt = 0;
                });
            }
        }

        /// <summary>
        /// Maps the ComparisonStatus of a validation result onto the match badge.
        /// A disconnect during validation shows amber "Applied (not verified)" -
        /// the values went in but could not be read back. Any other failure is Error.
        /// </summary>
        private void UpdateValidationDisplay(MatchStatusViewModel matchStatus, EntityComparisonResult result)
        {
            switch (result.Status)
            {
                case ComparisonStatus.Success:
                    matchStatus.ValidationStatus = "Validated";
                    matchStatus.ValidationLevel = StatusLevel.Success;
                    // The provider's message is preferred, with a fixed text when it gives none.
                    matchStatus.ValidationTooltip = result.StatusMessage ?? "All values match the session file.";
                    break;
                case ComparisonStatus.PartialMatch:
                    matchStatus.ValidationStatus = $"Mismatches: {result.MismatchCount}";
                    matchStatus.ValidationLevel = StatusLevel.Warning;
                    matchStatus.ValidationTooltip = $"{result.MismatchCount} value(s) differ between the session file and the device. " +
                                                  "Click for details.";
                    break;
                case ComparisonStatus.TimedOut:
                    // A timeout with IsDisconnected set means values were written but not read
                    // back, so it gets the same caution label as the disconnect case below.
                    matchStatus.ValidationStatus = result.IsDisconnected ? "Applied (not verified)" : "Timed Out";
                    matchStatus.ValidationLevel = StatusLevel.Caution;
                    matchStatus.ValidationTooltip = result.IsDisconnected
                        ? "Values were written to the device but could not be verified. " +
                          "The device disconnected before validation could complete."
                        : "Validation timed out waiting for the device to respond. " +
                          "The device may be busy or unreachable.";
                    break;
                default:
                    if (result.IsDisconnected)
                    {
                        // Config was written but validation couldn't read it back.
                        // Amber - data integrity fine, validation abandoned.
                        matchStatus.ValidationStatus = "Applied (not verified)";
                        matchStatus.ValidationLevel = StatusLevel.Caution;
                        matchStatus.ValidationTooltip = "Values were written to the device but could not be verified. " +
                                                      "The device disconnected before validation could start.";
                    }
                    else
                    {
                        matchStatus.ValidationStatus = "Failed";
                        matchStatus.ValidationLevel = StatusLevel.Error;
                        matchStatus.ValidationTooltip = result.StatusMessage ?? "Validation failed.";
                    }
                    break;
            }
        }

        /// <summary>
        /// Polls every 200 ms against one deadline for both phases. Phase one returns true once the
        /// device has stayed connected for 5 s and is ready. A disconnect ends phase one, and phase
        /// two waits for the device to be connected and ready, pauses 1 s and returns true if it is
        /// still connected. Example with 15 s: a drop at 3 s and a return at 9 s yields true at
        /// about 10 s. Task.Delay with ct throws OperationCanceledException when cancelled, which
        /// LoadFile leaves out of its error log.
        /// </summary>
        private static async Task<bool> WaitForDeviceStableAsync(IDevice device, TimeSpan timeout, CancellationToken ct)
        {
            var sw = Stopwatch.StartNew();
            bool wasDisconnected = false;
            var stableStart = Stopwatch.StartNew();
            while (sw.Elapsed < timeout)
            {
                if (ct.IsCancellationRequested) return false;
                if (!device.IsConnected())
                {
                    wasDisconnected = true;
                    stableStart.Restart();
                    break;
                }
                if (stableStart.ElapsedMilliseconds >= 5000 && device.IsReady)
                {
                    return true;
                }
                await Task.Delay(200, ct);
            }

            if (wasDisconnected)
            {
                while (sw.Elapsed < timeout)
                {
                    if (ct.IsCancellationRequested) return false;
                    if (device.IsConnected() && device.IsReady)
                    {
                        await Task.Delay(1000, ct);
                        if (device.IsConnected()) return true;
                    }
                    await Task.Delay(200, ct);
                }
                return false;
            }

            // Reached when phase one runs out of time without a disconnect; the result is whatever
            // the device's state is at this last check.
            return device.IsConnected() && device.IsReady;
        }

        /// <summary>
        /// Clears all earlier validation state and shows a zeroed progress bar before a new apply
        /// starts.
        /// </summary>
        private static void ShowMatchStatus(MatchStatusViewModel matchStatus)
        {
            if (matchStatus != null)
            {
                SafeGuiInvoker.TryInvoke(() =>
                {
                    matchStatus.MatchProgress = 0;
                    matchStatus.ShowProgress = true;
                    matchStatus.IsValidationResultVisible = false;
                    matchStatus.IsValidating = false;
                    matchStatus.ValidationLevel = StatusLevel.None;
                    matchStatus.ValidationStatus = null;
                    matchStatus.ValidationResult = null;
                    matchStatus.ValidationTooltip = null;
                });
            }
        }

        /// <summary>
        /// Builds the description of a new racked virtual device from the session device's source
        /// info under the current brand, stores the clone under its slot key and publishes the
        /// create request. TryAdd keeps an earlier clone already waiting for the same slot. The
        /// clone is applied once the virtual supervisor reports a device at that slot.
        /// </summary>
        private void CreateAndUpdateVirtualDevices(SessionDevice sessionDeviceClone)
        {
            var deviceInfo = sessionDeviceClone.SourceDeviceInfo;
            var newVirtualDevice = new NewRackedVirtualDeviceInfo
            {
                OemBrandId = CurrentBrandPrincipal.CurrentBrand.Id,
                OemBrandName = CurrentBrandPrincipal.CurrentBrand.Name,
                DeviceName = deviceInfo.OemModelName,
                ModelNo = deviceInfo.ModelNo,
                InterfaceNo = deviceInfo.InterfaceNo,
                OemModelName = deviceInfo.OemModelName,
                Architecture = deviceInfo.Architecture,
                InputChannelCount = deviceInfo.InputChannelCount,
                OutputChannelCount = deviceInfo.OutputChannelCount,
                IsDanteInstalled = deviceInfo.IsDanteInstalled,
                RackLocation = deviceInfo.RackLocation,
                RackPosition = deviceInfo.RackPosition
            };

            var key = RackFormatter.NormalizeToTwoDigits(deviceInfo.RackLocation)
                    + RackFormatter.NormalizeToTwoDigits(deviceInfo.RackPosition);
            _devicesClonesToApply.TryAdd(key, sessionDeviceClone);
            _eventAggregator.GetEvent<CreateVirtualDeviceInRackEvent>().Publish(newVirtualDevice);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Supervisors_AvailabilityChanged(object sender, EventArgs e)
        {
            AttachToSupervisor();
        }

        /// <summary>
        /// Adds view models for the devices each supervisor already holds, taken from DevicesCopy,
        /// then subscribes to their later device events. Removing the availability handler first
        /// keeps this from running a second time.
        /// </summary>
        private void AttachToSupervisor()
        {
            _supervisors.AvailabilityChanged -= Supervisors_AvailabilityChanged;
            var virtualSupervisor = _supervisors.Virtual;
            virtualSupervisor.DevicesCopy.ForEach(d => AddVirtualVm(d));
            virtualSupervisor.NewDeviceFound += VirtualSupervisor_NewDeviceFound;
            virtualSupervisor.TerminateDevice += VirtualSupervisor_TerminateDevice;

            var physicalSupervisor = _supervisors.Physical;
            physicalSupervisor.DevicesCopy.ForEach(d => AddPhysicalVm(d));
            physicalSupervisor.NewDeviceFound += PhysicalSupervisor_NewDeviceFound;
            physicalSupervisor.NewFallbackDeviceFound += PhysicalSupervisor_NewFallbackDeviceFound;
            physicalSupervisor.TerminateDevice += PhysicalSupervisor_TerminateDevice;
            physicalSupervisor.FirmwareUpdateRequired += PhysicalSupervisor_FirmwareUpdateReqired;
        }

        /// <summary>
        /// Returns the first view model of type T whose device DeviceIdentity.AreSame reports as
        /// the given device, or null. Callers use it to avoid duplicate view models and to find the
        /// view model to remove.
        /// </summary>
        private T GetMatching<T>(IDevice device) where T : SessionFileDeviceViewModelBase
        {
            lock (_devicesLock)
            {
                return _devices?.OfType<T>().FirstOrDefault(f => DeviceIdentity.AreSame(f.Device, device));
            }
        }

        private void PhysicalSupervisor_FirmwareUpdateReqired(object sender, FirmwareUpdateRequiredEventArgs e)
        {
            AddPhysicalVmRequiringFirmwareUpdate(e.Device);
        }

        private void VirtualSupervisor_TerminateDevice(object sender, TerminateDeviceEventArgs e)
        {
            VirtualSessionFileDeviceViewModel vDevice = GetMatching<VirtualSessionFileDeviceViewModel>(e.Device);
            if (vDevice == null) return;

            // Removing raises CollectionChanged, which takes _matchedLocationRowsLock while this
            // lock is held, so on this path the device lock is taken before the row lock.
            lock (_devicesLock)
            {
                _devices.Remove(vDevice);
                vDevice.Dispose();
            }
        }

        private void PhysicalSupervisor_TerminateDevice(object sender, TerminateDeviceEventArgs e)
        {
            var pDevice = GetMatching<PhysicalSessionFileDeviceViewModel>(e.Device);
            if (pDevice == null)
            {
                return;
            }
            lock (_devicesLock)
            {
                _devices.Remove(pDevice);
                pDevice.Dispose();
            }
        }

        private void PhysicalSupervisor_NewFallbackDeviceFound(object sender, NewFallbackDeviceFoundEventArgs e)
        {
            AddPhysicalVm(e.Device);
        }

        private void PhysicalSupervisor_NewDeviceFound(object sender, NewDeviceFoundEventArgs e)
        {
            AddPhysicalVm(e.Device);
        }

        /// <summary>
        /// Runs only with a selected session and no load in progress, and only if the reader
        /// returns data. It optionally terminates every virtual device, applies the session's
        /// database files, migrates legacy drive module keys to rack-based keys, updates rack names
        /// and applies all device clones. The clones-applied event is published even when an
        /// earlier step throws, while the positions-applied event and the session-loaded notice are
        /// skipped then. The loading flags and the token source are reset in every case.
        /// </summary>
        private async void LoadFile()
        {
            if (_workspaceSessionViewModel.SelectedSessionItem != null && !_isLoadingSession)
            {
                var model = _workspaceSessionViewModel.SelectedSessionItem as SessionModel;
                var sessionData = _sessionFileReader.Load(_workspaceSessionViewModel.SelectedSessionItem.Id);
                if (sessionData != null)
                {
                    _loadCts = new CancellationTokenSource();
                    IsLoadingSession = true;
                    try
                    {
                        if (AutoDeleteVirtualDevices)
                        {
                            List<SessionFileDeviceViewModelBase> devicesToDelete;
                            lock (_devicesLock)
                            {
                                // Copied under the lock because terminating devices removes view
                                // models from _devices while this loop runs.
                                devicesToDelete = _devices.ToList();
                            }
                            foreach (var device in devicesToDelete)
                            {
                                if (device is VirtualSessionFileDeviceViewModel vDevice)
                                {
                                    _removeVirtualDeviceCommand.Execute(vDevice);
                                    var matchedLocation = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == vDevice.RackLocation);
                                    var matchStatus = matchedLocation?.GetStatusAtPosition(vDevice.RackPosition);
                                    // The progress of the terminated device's slot is hidden as
                                    // well.
                                    HideMatchStatus(matchStatus);
                                }
                            }
                        }

                        try
                        {
                            _databaseGatherer.ApplyFiles(sessionData.SessionDatabaseFiles);
                            // Entries with a null clone or null source info are skipped; each
                            // remaining device contributes its handle, rack location, rack
                            // position, model number and interface number.
                            _driveModuleSessionInfoProvider.MigrateLegacyKeysToRackBased(
                                sessionData.SessionDevices
                                    .Where(d => d?.SourceDeviceInfo != null)
                                    .Select(d => (d.SourceDeviceInfo.DeviceHandle, d.SourceDeviceInfo.RackLocation, d.SourceDeviceInfo.RackPosition, d.SourceDeviceInfo.ModelNo, d.SourceDeviceInfo.InterfaceNo))
                                    .ToList());
                            _rackLocationNameMapProvider.UpdateNames(sessionData.RackLocationNameMap);
                            var applyTask = ApplyDeviceClonesAsync(sessionData.SessionDevices, _loadCts.Token);
                            try
                            {
                                await applyTask;
                            }
                            catch
                            {
                                // await rethrows only the first failure, so all of them are read
                                // from the task itself. Cancellations are dropped, and when only
                                // cancellations occurred nothing is logged.
                                var errors = applyTask.Exception?.Flatten().InnerExceptions.Where(e => !(e is OperationCanceledException)).ToList();
                                if (errors?.Count > 0)
                                {
                                    _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                                    {
                                        Title = "Session Apply Exception",
                                        Details = "One or more session-device applies failed",
                                        Exception = applyTask.Exception
                                    });
                                }
                            }
                        }
                        finally
                        {
                            _eventAggregator.GetEvent<SessionDeviceClonesAppliedEvent>().Publish();
                        }
                        _eventAggregator.GetEvent<SessionPositionsAppliedEvent>().Publish();
                        // A selected item that is not a SessionModel is still loaded, but the
                        // workspace is not told about it.
                        if (model != null) _workspaceSessionViewModel.NotifySessionLoaded(model);
                    }
                    finally
                    {
                        IsLoadingSession = false;
                        IsCancelWarningVisible = false;
                        _loadCts?.Dispose();
                        _loadCts = null;
                    }
                }
            }
        }

        /// <summary>
        /// Hides only the progress bar; any validation result already shown stays.
        /// </summary>
        private static void HideMatchStatus(MatchStatusViewModel matchStatus)
        {
            if (matchStatus != null)
            {
                SafeGuiInvoker.TryInvoke(() =>
                {
                    matchStatus.MatchProgress = 0;
                    matchStatus.ShowProgress = false;
                });
            }
        }

        /// <summary>
        /// Returns the existing view model for the device when there is one. Otherwise it builds
        /// one on the UI thread, adds it under the device lock and returns it.
        /// </summary>
        private VirtualSessionFileDeviceViewModel AddVirtualVm(IDevice device)
        {
            var vDevice = GetMatching<VirtualSessionFileDeviceViewModel>(device);
            if (vDevice != null)
            {
                return vDevice;
            }

            return SafeGuiInvoker.Invoke(() =>
            {
                var viewModel = new VirtualSessionFileDeviceViewModel(_deviceSessionCloneProvider, _eventAggregator, _rackPositionCoordinator)
                {
                    Device = device,
                };
                lock (_devicesLock)
                {
                    _devices.Add(viewModel);
                }
                return viewModel;
            }, true);
        }

        /// <summary>
        /// Skips devices that already have a physical view model. Otherwise it creates one through
        /// the MEF export factory on the UI thread, keeps the export context for disposal and adds
        /// the view model under the device lock.
        /// </summary>
        private void AddPhysicalVm(IDevice device)
        {
            var pDevice = GetMatching<PhysicalSessionFileDeviceViewModel>(device);
            if (pDevice != null)
            {
                return;
            }

            SafeGuiInvoker.TryInvoke(() =>
            {
                var context = _physicalDeviceViewModelFactory.CreateExport();
                _physicalDeviceExports.Add(context);
                var viewModel = context.Value;
                viewModel.Device = device;
                lock (_devicesLock)
                {
                    _devices.Add(viewModel);
                }
            }, true);
        }

        private readonly List<ExportLifetimeContext<PhysicalSessionFileDeviceViewModel>> _physicalDeviceExports = new List<ExportLifetimeContext<PhysicalSessionFileDeviceViewModel>>();

        /// <summary>
        /// Devices that need a firmware update are added the same way as other physical devices,
        /// through the export factory and with the same duplicate check.
        /// </summary>
        private void AddPhysicalVmRequiringFirmwareUpdate(IDevice device)
        {
            var pDevice = GetMatching<PhysicalSessionFileDeviceViewModel>(device);
            if (pDevice != null)
            {
                return;
            }
            SafeGuiInvoker.TryInvoke(() =>
            {
                var context = _physicalDeviceViewModelFactory.CreateExport();
                _physicalDeviceExports.Add(context);
                var viewModel = context.Value;
                viewModel.Device = device;
                lock (_devicesLock)
                {
                    _devices.Add(viewModel);
                }
            }, true);
        }

        /// <summary>
        /// Adds the view model and builds the slot key from the device's normalized rack location
        /// and position. When a session clone waits for that slot, it applies groups and session
        /// values with progress and then hides the progress. Unlike the physical path, this one has
        /// no architecture check, stability wait, validation or cancellation token. The finally
        /// block completes any pending waiter, even after a logged failure, so
        /// CreateAndAwaitVirtualDeviceApplyAsync can continue.
        /// </summary>
        private async void VirtualSupervisor_NewDeviceFound(object sender, NewDeviceFoundEventArgs e)
        {
            AddVirtualVm(e.Device);

            _lastActivationTime = DateTime.Now;

            string rackLocation = RackFormatter.NormalizeToTwoDigits(e.Device.Layout.RackLocation?.Value);
            string rackPosition = RackFormatter.NormalizeToTwoDigits(e.Device.Layout.RackPosition?.Value);
            var key = rackLocation + rackPosition;
            if (_devicesClonesToApply.TryRemove(key, out var sessionDeviceClone))
            {
                try
                {
                    var matchedLocation = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == rackLocation);
                    var matchStatus = matchedLocation?.GetStatusAtPosition(rackPosition);
                    ShowMatchStatus(matchStatus);
                    await _sessionGroups.ApplySessionGroupsAsync(e.Device, CloneMembership(sessionDeviceClone), CancellationToken.None);
                    var adapter = _deviceSessionUpdateAdapterFactoryProvider.Create(sessionDeviceClone, e.Device, ApplyPresets, ApplySnapshots, ApplyNetworkConfig);
                    await SafeGuiInvoker.InvokeAsync(() =>
                    {
                        adapter.Update(progress =>
                        {
                            if (matchStatus != null)
                            {
                                matchStatus.MatchProgress = (int)(progress * 100);
                            }
                        });
                    });
                    HideMatchStatus(matchStatus);
                }
                catch (Exception ex)
                {
                    _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                    {
                        Title = "Session Apply Exception",
                        Details = "Failed to apply session data to a new virtual device",
                        Exception = ex
                    });
                }
                finally
                {
                    if (_pendingVirtualApplies.TryRemove(key, out var tcs))
                    {
                        tcs.TrySetResult(true);
                    }
                }
            }
        }

        /// <summary>
        /// Runs once, guarded by _disposed. It detaches the layout handlers and disposes every
        /// device view model, releases the physical export contexts, disposes the rows, detaches
        /// the supervisor and collection events, and then marks the instance disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            lock (_devicesLock)
            {
                foreach (var vm in _devices)
                {
                    if (vm.Device?.Layout?.RackLocation != null)
                    {
                        vm.Device.Layout.RackLocation.PropertyChanged -= RackLocationUpdate;
                    }
                    if (vm.Device?.Layout?.RackPosition != null)
                    {
                        vm.Device.Layout.RackPosition.PropertyChanged -= RackPositionUpdate;
                    }
                    vm.Dispose();
                }
                // The handler is still attached here, but Clear raises a Reset with no item lists,
                // so the rows are not changed and are disposed directly below.
                _devices.Clear();
            }
            foreach (var ctx in _physicalDeviceExports)
            {
                ctx.Dispose();
            }
            _physicalDeviceExports.Clear();
            foreach (var vm in _matchedLocationRows)
            {
                vm.Dispose();
            }
            var virtualSupervisor = _supervisors.Virtual;
            virtualSupervisor.NewDeviceFound -= VirtualSupervisor_NewDeviceFound;
            virtualSupervisor.TerminateDevice -= VirtualSupervisor_TerminateDevice;

            var physicalSupervisor = _supervisors.Physical;
            physicalSupervisor.NewDeviceFound -= PhysicalSupervisor_NewDeviceFound;
            physicalSupervisor.NewFallbackDeviceFound -= PhysicalSupervisor_NewFallbackDeviceFound;
            physicalSupervisor.TerminateDevice -= PhysicalSupervisor_TerminateDevice;

            _sessionFileDevices.CollectionChanged -= _sessionFileDevices_CollectionChanged;
            _devices.CollectionChanged -= _devices_CollectionChanged;
            _disposed = true;
        }
    }
}
