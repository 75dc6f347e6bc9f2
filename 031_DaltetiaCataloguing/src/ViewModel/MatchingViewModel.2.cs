/*
 * Matches devices stored in a session file against live physical and virtual devices, then writes
 * the session data onto them. Live device view models come from the attached supervisors into
 * _devices, and the selected session's devices sit in _sessionFileDevices. Change handlers on both
 * collections group entries by normalized rack location into MatchedDeviceLocationRow rows, which
 * share the rack-location name map and the rack-position coordinator. LoadFile reads the selected
 * session, optionally removes virtual devices, then applies every session device at once. Each
 * clone is written to the live device at the same rack location and position, or a virtual device
 * is requested and filled when the supervisor reports it; written devices are awaited until stable
 * and then validated. Status cells are updated through the GUI invoker, and _devicesLock and the
 * row collection itself serve as locks for cross-thread access.
 */
using System;
using System.IO;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Prism.Events;
using System.Diagnostics;
using Daltetia.Security;
using Daltetia.Diagnostics;
using System.Threading;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Daltetia.Session;
using System.Collections.Generic;
using Daltetia.Data;
using Daltetia.IO;
using Daltetia.Branding;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Daltetia.Cataloguing.ViewModel
{
    /// <summary>
    /// Exported to MEF with a shared creation policy, so a composition container hands the same
    /// instance to every importer; that instance holds supervisor event subscriptions until Dispose
    /// is called.
    /// </summary>
    [Export(typeof(MatchingViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class MatchingViewModel : Prism.Mvvm.BindableBase, IDisposable
    {
        private readonly DialogProvider _dialogProvider;
        private readonly IDeviceSessionProvider _deviceSessionCloneProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly AttachedDeviceSupervisors _supervisors;
        /// <summary>
        /// Live device view models, one per physical or virtual device, guarded by _devicesLock;
        /// every add or remove flows through _devices_CollectionChanged into the matched rows.
        /// </summary>
        private readonly ObservableCollection<SessionFileDeviceViewModelBase> _devices;
        private readonly Prism.Commands.DelegateCommand _loadFileCommand;
        private readonly Prism.Commands.DelegateCommand _requestCancelLoadCommand;
        private readonly Prism.Commands.DelegateCommand _confirmCancelLoadCommand;
        private readonly Prism.Commands.DelegateCommand _dismissCancelWarningCommand;
        private readonly Prism.Commands.DelegateCommand _startCommand;
        private readonly Prism.Commands.DelegateCommand<VirtualSessionFileDeviceViewModel> _removeVirtualDeviceCommand;
        private readonly Prism.Commands.DelegateCommand<Converters.RenameRackLocationArgs> _renameWholeRackLocationCommand;
        private ExportFactory<PhysicalSessionFileDeviceViewModel> _physicalDeviceViewModelFactory;
        private readonly WorkspaceSessionViewModel _workspaceSessionViewModel;
        private ISessionDeviceUpdateFactory _deviceSessionUpdateAdapterFactoryProvider;
        private bool _disposed = false;
        private IDatabaseAggregator _databaseGatherer;
        private ISessionFileReader _sessionFileReader;
        /// <summary>
        /// Devices read from the selected session file; every change is mirrored into the matched
        /// rows by _sessionFileDevices_CollectionChanged.
        /// </summary>
        private readonly ObservableCollection<DeviceInfoState> _sessionFileDevices = new ObservableCollection<DeviceInfoState>();
        private bool _canLoadSessionFile;
        private bool _isLoadingSession;
        private bool _isCancelWarningVisible;
        /// <summary>
        /// Exists only while LoadFile runs; the confirm-cancel command cancels it, and LoadFile
        /// disposes and clears it in its finally block.
        /// </summary>
        private CancellationTokenSource? _loadCts;
        private bool _autoCreateVirtualDevices;
        private bool _autoDeleteVirtualDevices;
        private bool _applyNetworkConfig;
        private bool _applyPresets;
        private bool _applySnapshots;
        /// <summary>
        /// Copy of the selected session's rack-location names, replaced on each SessionFileSelected
        /// and handed to every new row and to rows touched by a session-file change.
        /// </summary>
        private Dictionary<string, string> _sessionFileRackLocationNameMap = new Dictionary<string, string>();
        /// <summary>
        /// One row per normalized rack location, combining live and session-file devices; the
        /// collection object itself is the lock for its changes and for WPF collection
        /// synchronization.
        /// </summary>
        private readonly ObservableCollection<MatchedDeviceLocationRow> _matchedLocationRows = new ObservableCollection<MatchedDeviceLocationRow>();
        private readonly RackLocationNameMapProvider _rackLocationNameMapProvider;
        private readonly IRackPositionCoordinator _rackPositionCoordinator;
        private readonly ISessionValidationProvider _sessionValidationProvider;
        private readonly Daltetia.Session.IDriveModuleSessionInfoProvider _driveModuleSessionInfoProvider;
        /// <summary>
        /// Session clones waiting for a requested virtual device, keyed by normalized rack location
        /// followed by normalized position; VirtualSupervisor_NewDeviceFound removes an entry when
        /// the matching device appears.
        /// </summary>
        private ConcurrentDictionary<string, SessionDevice> _devicesClonesToApply;
        /// <summary>
        /// Completion sources for virtual-device applies under the same keys, so
        /// CreateAndAwaitVirtualDeviceApplyAsync can wait until the new-device handler has
        /// finished.
        /// </summary>
        private ConcurrentDictionary<string, TaskCompletionSource<bool>> _pendingVirtualApplies = new();
        /// <summary>
        /// Lifetime contexts of physical view models created through the export factory, kept so
        /// Dispose can release them.
        /// </summary>
        private List<ExportLifetimeContext<PhysicalSessionFileDeviceViewModel>> _physicalDeviceExports = new ();
        /// <summary>
        /// Guards _devices; it is also registered with WPF, so the bound view reads the collection
        /// under the same lock.
        /// </summary>
        private readonly object _devicesLock = new object();

        /// <summary>
        /// Wires the injected services, enables cross-thread binding on both live collections,
        /// creates the commands and attaches the change handlers, and only then attaches to the
        /// supervisors, so the devices they already hold are routed into rows.
        /// </summary>
        [ImportingConstructor]
        internal MatchingViewModel(
            IEventAggregator eventAggregator,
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
            Daltetia.Session.IDriveModuleSessionInfoProvider driveModuleSessionInfoProvider,
            DialogProvider dialogProvider)
        {
            _dialogProvider = dialogProvider;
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
            // WPF takes _devicesLock when reading this collection, which lets supervisor threads
            // add and remove view models while the view is bound.
            BindingOperations.EnableCollectionSynchronization(_devices, _devicesLock);
            BindingOperations.EnableCollectionSynchronization(_matchedLocationRows, _matchedLocationRows);

            _loadFileCommand = new Prism.Commands.DelegateCommand(LoadFile);
            _requestCancelLoadCommand = new Prism.Commands.DelegateCommand(() => IsCancelWarningVisible = true);
            // Cancelling only signals the token; LoadFile keeps running until the concurrent
            // applies observe it.
            _confirmCancelLoadCommand = new Prism.Commands.DelegateCommand(() => { _loadCts?.Cancel(); IsCancelWarningVisible = false; });
            _dismissCancelWarningCommand = new Prism.Commands.DelegateCommand(() => IsCancelWarningVisible = false);
            LiveDevices = CollectionViewSource.GetDefaultView(_devices);
            _deviceSessionUpdateAdapterFactoryProvider = deviceSessionUpdateAdapterFactoryProvider;

            // Both handlers must be attached before AttachToSupervisor adds the existing devices
            // below, otherwise those devices would never reach a row.
            _sessionFileDevices.CollectionChanged += _sessionFileDevices_CollectionChanged;
            _devices.CollectionChanged += _devices_CollectionChanged;

            // Subscribing before checking Virtual means a supervisor that becomes available
            // between the check and the subscription still triggers attachment; when Virtual is
            // already set, the handler is removed and attachment happens right away.
            _supervisors.AvailabilityChanged += Supervisors_AvailabilityChanged;
            if (_supervisors.Virtual is not null)
            {
                _supervisors.AvailabilityChanged -= Supervisors_AvailabilityChanged;
                AttachToSupervisor();
            }

            // Removing a virtual device only terminates it; its view model leaves _devices later,
            // through VirtualSupervisor_TerminateDevice.
            _removeVirtualDeviceCommand = new Prism.Commands.DelegateCommand<VirtualSessionFileDeviceViewModel>(vm => vm.Device.Terminate());
            _renameWholeRackLocationCommand = new Prism.Commands.DelegateCommand<Converters.RenameRackLocationArgs>(RenameWholeRackLocation);
            _deviceSessionCloneProvider = deviceSessionCloneProvider;
        }

        /// <summary>
        /// Groups added or removed live view models by normalized rack location and moves them into
        /// or out of the matching rows; a Reset carries neither NewItems nor OldItems, so it
        /// changes no rows here.
        /// </summary>
        private void _devices_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems is not null)
            {
                var newItemsByRackLocation = e.NewItems.OfType<SessionFileDeviceViewModelBase>()
                    .GroupBy(c => RackFormatter.NormalizeToTwoDigits(c.RackLocation)).ToDictionary(c => c.Key, c => c.ToList());

                AddLiveDevices(newItemsByRackLocation);
            }

            if (e.OldItems is not null)
            {
                var oldItemsByRackLocation = e.OldItems.OfType<SessionFileDeviceViewModelBase>()
                    .GroupBy(c => RackFormatter.NormalizeToTwoDigits(c.RackLocation)).ToDictionary(c => c.Key, c => c.ToList());

                RemoveLiveDevices(oldItemsByRackLocation);
            }

        }

        /// <summary>
        /// For each location, finds the row with that normalized key or creates one, adds the view
        /// models, and starts watching each device's rack location and position so later edits move
        /// the device or refresh its row. The whole method runs under the row-collection lock.
        /// </summary>
        private void AddLiveDevices(Dictionary<string, List<SessionFileDeviceViewModelBase>> newItemsByRackLocation)
        {
            lock (_matchedLocationRows)
            {
                foreach (var item in newItemsByRackLocation)
                {
                    var normalizedKey = RackFormatter.NormalizeToTwoDigits(item.Key);
                    var existingContainerRow = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == normalizedKey);

                    if (existingContainerRow is null)
                    {
                        existingContainerRow = new MatchedDeviceLocationRow(item.Key, _sessionFileRackLocationNameMap, _rackLocationNameMapProvider, _rackPositionCoordinator);
                        _matchedLocationRows.Add(existingContainerRow);
                    }

                    // All view models of one location are handed to the row in a single call.
                    existingContainerRow.Add(item.Value);
                    item.Value.ForEach(c =>
                    {
                        if (c.Device.Layout.RackLocation is not null)
                            c.Device.Layout.RackLocation.PropertyChanged += RackLocationUpdate;
                        if (c.Device.Layout.RackPosition is not null)
                            c.Device.Layout.RackPosition.PropertyChanged += RackPositionUpdate;
                    });
                }
            }
        }

        /// <summary>
        /// A position change keeps the device in its row, so only that row's match status is
        /// recomputed.
        /// </summary>
        private void RackPositionUpdate(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is DeviceIdRackPosition rackPosition && rackPosition.Device is IDevice device)
            {
                var containerRow = _matchedLocationRows.FirstOrDefault(c => c.ContainsLiveDevice(device));
                containerRow?.RefreshMatchStatus();
            }
        }

        /// <summary>
        /// Rack-location changes go to DeviceRackUpdate, which can move the device to another row;
        /// senders that are not DeviceIdRackLocation, or that have no device, are ignored.
        /// </summary>
        private void RackLocationUpdate(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is DeviceIdRackLocation rackLocation && rackLocation.Device is IDevice device)
            {
                DeviceRackUpdate(device);
            }

        }

        /// <summary>
        /// Moves a live view model to the row for its device's new rack location. For example, a
        /// device in row 02 whose location changes to a value normalizing to 04 is removed from row
        /// 02, which is disposed if it becomes empty, and added to row 04, which is created if
        /// needed. Nothing happens when the device is in no row, has no location, or already sits
        /// in the row for its new key.
        /// </summary>
        private void DeviceRackUpdate(IDevice device)
        {
            var vm = _matchedLocationRows.SelectMany(c => c.GetLiveDevices(device)).FirstOrDefault();

            if (vm is null) return;

            var newRackLocation = device.Layout.RackLocation;
            if (newRackLocation is null) return;
            var normalizedNewKey = RackFormatter.NormalizeToTwoDigits(newRackLocation.Value);

            var vms = new List<SessionFileDeviceViewModelBase>() { vm };

            var currentLocation = _matchedLocationRows.FirstOrDefault(c => c.ContainsLiveDevice(device))?.RackLocation;

            // Returning here also keeps an edit that leaves the normalized key unchanged from
            // rebuilding the row.
            if (currentLocation == normalizedNewKey) return;

            // Captured before the removal, because RemoveLiveDevices drops and disposes the row if
            // this device was its last member.
            var destinationLocation = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == currentLocation);

            RemoveLiveDevices(new Dictionary<string, List<SessionFileDeviceViewModelBase>>() { { currentLocation, vms } });
            AddLiveDevices(new Dictionary<string, List<SessionFileDeviceViewModelBase>>() { { normalizedNewKey, vms } });

            // Only a row that still exists after the move, meaning it kept other devices, gets its
            // rack-location binding refreshed.
            if (destinationLocation is not null && _matchedLocationRows.Contains(destinationLocation))
            {
                destinationLocation.RefreshRackLocationBinding();
            }
        }

        /// <summary>
        /// Stops watching each device's rack location and position, removes the device from its
        /// row, and then removes and disposes the rows left empty. Rows are collected first so the
        /// row collection is not changed while it is being searched; locations with no row are
        /// skipped.
        /// </summary>
        private void RemoveLiveDevices(Dictionary<string, List<SessionFileDeviceViewModelBase>> oldItemsByRackLocation)
        {
            var rowsToRemove = new List<MatchedDeviceLocationRow>();
            foreach (var item in oldItemsByRackLocation)
            {
                var normalizedKey = RackFormatter.NormalizeToTwoDigits(item.Key);
                var existingContainerRow = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == normalizedKey);

                if (existingContainerRow is not null)
                {
                    // ToList copies the group, so the loop works on its own list.
                    item.Value.ToList().ForEach(c =>
                    {
                        if (c.Device.Layout.RackLocation is not null)
                            c.Device.Layout.RackLocation.PropertyChanged -= RackLocationUpdate;
                        if (c.Device.Layout.RackPosition is not null)
                            c.Device.Layout.RackPosition.PropertyChanged -= RackPositionUpdate;
                        existingContainerRow.Remove(c);
                    });

                    if (existingContainerRow.IsEmpty)
                    {
                        rowsToRemove.Add(existingContainerRow);
                    }
                }
            }
            // Empty rows are removed and disposed under the row lock, only after every group has
            // been processed.
            lock (_matchedLocationRows)
            {
                foreach (var row in rowsToRemove)
                {
                    _matchedLocationRows.Remove(row);
                    row.Dispose();
                }
            }
        }

        /// <summary>
        /// Mirrors session-file device changes into the rows. A Reset, raised by Clear in
        /// SessionFileSelected, empties the session-file side of every row while keeping the rows
        /// and their live devices.
        /// </summary>
        private void _sessionFileDevices_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Held so WPF does not read the rows while they are being cleared.
                lock (_matchedLocationRows)
                {
                    foreach (var container in _matchedLocationRows)
                    {
                        container.ClearSessionFileDevices();
                    }
                }
            }
            else
            {
                var containersToUpdate = new HashSet<MatchedDeviceLocationRow>();

                if (e.NewItems is not null)
                {
                    try
                    {
                        // Session devices without a source rack location are dropped, because they
                        // cannot be placed in any row.
                        var newItemsByRackLocation = e.NewItems.OfType<DeviceInfoState>()
                            .Where(c => c.SourceInfo?.RackLocation is not null)
                            .GroupBy(c => RackFormatter.NormalizeToTwoDigits(c.SourceInfo!.RackLocation)).ToDictionary(c => c.Key, c => c.ToList());

                        lock (_matchedLocationRows)
                        {
                            foreach (var item in newItemsByRackLocation)
                            {
                                // The key is normalized again before the lookup, as in the
                                // live-device handlers.
                                var normalizedKey = RackFormatter.NormalizeToTwoDigits(item.Key);
                                var existingContainerRow = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == normalizedKey);

                                if (existingContainerRow is null)
                                {
                                    existingContainerRow = new MatchedDeviceLocationRow(item.Key, _sessionFileRackLocationNameMap, _rackLocationNameMapProvider, _rackPositionCoordinator);
                                    _matchedLocationRows.Add(existingContainerRow);
                                }

                                // Each session device is wrapped in a new view model before it is
                                // added to its row.
                                existingContainerRow.Add(item.Value.Select(c => new SessionFileDeviceViewModel(c) as SessionFileFileViewModelBase).ToList());
                                containersToUpdate.Add(existingContainerRow);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged for the user and then rethrown to the code that
                        // changed the collection.
                        _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                        {
                            Title = "Session Load Exception",
                            Details = "Exception loading session file devices",
                            Exception = ex
                        });
                        throw;
                    }
                }

                if (e.OldItems is not null)
                {
                    // Removals use the same grouping; locations without a row are ignored.
                    var oldItemsByRackLocation = e.OldItems.OfType<DeviceInfoState>()
                        .Where(c => c.SourceInfo?.RackLocation is not null)
                        .GroupBy(c => RackFormatter.NormalizeToTwoDigits(c.SourceInfo!.RackLocation)).ToDictionary(c => c.Key, c => c.ToList());

                    foreach (var item in oldItemsByRackLocation)
                    {
                        var normalizedKey = RackFormatter.NormalizeToTwoDigits(item.Key);
                        var existingContainerRow = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == normalizedKey);

                        if (existingContainerRow is not null)
                        {
                            item.Value.ToList().ForEach(item => existingContainerRow.Remove(new SessionFileDeviceViewModel(item)));
                            containersToUpdate.Add(existingContainerRow);
                        }
                    }
                }

                // Single batched update across all item changes at once.
                foreach (var container in containersToUpdate)
                {
                    // Each touched row refreshes its names from the current map once, however many
                    // of its devices changed.
                    container.UpdateRackLocationNameMap(_sessionFileRackLocationNameMap);
                }
            }

        }

        public ICommand StartCommand => _startCommand;
        public System.ComponentModel.ICollectionView LiveDevices { get; }
        public ICommand LoadFileCommand => _loadFileCommand;
        public ICommand RequestCancelLoadCommand => _requestCancelLoadCommand;
        public ICommand ConfirmCancelLoadCommand => _confirmCancelLoadCommand;
        public ICommand DismissCancelWarningCommand => _dismissCancelWarningCommand;
        public ICommand RenameWholeRackLocationCommand => _renameWholeRackLocationCommand;
        public ObservableCollection<DeviceInfoState> SessionFileDevices => _sessionFileDevices;

        public ObservableCollection<MatchedDeviceLocationRow> MatchedLocationRows => _matchedLocationRows;

        /// <summary>
        /// Both this setter and the IsLoadingSession setter also raise CanClickLoadButton, because
        /// that value is derived from both flags.
        /// </summary>
        public bool CanLoadSessionFile
        {
            get => _canLoadSessionFile;
            set
            {
                if (SetProperty(ref _canLoadSessionFile, value))
                {
                    RaisePropertyChanged(nameof(CanClickLoadButton));
                }
            }
        }

        public bool IsLoadingSession
        {
            get => _isLoadingSession;
            set
            {
                if (SetProperty(ref _isLoadingSession, value))
                {
                    RaisePropertyChanged(nameof(CanClickLoadButton));
                }
            }
        }

        public bool IsCancelWarningVisible
        {
            get => _isCancelWarningVisible;
            set => SetProperty(ref _isCancelWarningVisible, value);
        }

        /// <summary>
        /// True only when a session file is selected and no load is running; after
        /// SessionFileSelected it is true, and it turns false while LoadFile awaits its applies.
        /// </summary>
        public bool CanClickLoadButton => _canLoadSessionFile && !_isLoadingSession;

        public bool AutoCreateVirtualDevices
        {
            get => _autoCreateVirtualDevices;
            set => SetProperty(ref _autoCreateVirtualDevices, value);
        }

        public bool AutoDeleteVirtualDevices
        {
            get => _autoDeleteVirtualDevices;
            set => SetProperty(ref _autoDeleteVirtualDevices, value);
        }

        /// <summary>
        /// Turning the option off takes effect at once. Turning it on leaves the field false and
        /// starts a confirmation dialog; assigning the current value again is ignored.
        /// </summary>
        public bool ApplyNetworkConfig
        {
            get => _applyNetworkConfig;
            set
            {
                if (_applyNetworkConfig == value) return;

                if (value)
                {
                    // Don't commit true until the user confirms.
                    _ = ConfirmAndApplyNetworkConfigAsync();
                }
                else SetProperty(ref _applyNetworkConfig, false);
            }
        }

        /// <summary>
        /// Asks the user to confirm, then stores the answer and raises the change so a bound
        /// checkbox shows the real state; declining, or a dialog failure (which is logged), leaves
        /// the option false.
        /// </summary>
        private async Task ConfirmAndApplyNetworkConfigAsync()
        {
            bool confirmed;
            try
            {
                confirmed = await _dialogProvider.ConfirmAsync(
                    "Network Configuration Warning",
                    "WARNING: Enabling this option will apply network configuration (IP address, subnet) " +
                    "from the session file to the devices.\n\n" +
                    "If the session file contains a different IP configuration than your current network, " +
                    "the devices may become unreachable and you may need to reconnect in the network tab " +
                    "or physically access them to restore connectivity.\n\n" +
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
            // Written directly rather than through SetProperty, so the notification fires even
            // when the value stays false; a checkbox the user ticked is then pushed back to
            // unchecked.
            _applyNetworkConfig = confirmed;
            RaisePropertyChanged(nameof(ApplyNetworkConfig));
        }

        public bool ApplyPresets
        {
            get => _applyPresets;
            set => SetProperty(ref _applyPresets, value);
        }

        public bool ApplySnapshots
        {
            get => _applySnapshots;
            set => SetProperty(ref _applySnapshots, value);
        }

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
        /// Moves every live device in the row's rack location to the new location name. A blank
        /// name or a missing row does nothing, and an unchanged name only refreshes the row's
        /// binding.
        /// </summary>
        private void RenameWholeRackLocation(Converters.RenameRackLocationArgs args)
        {
            if (args?.Row == null || string.IsNullOrWhiteSpace(args.NewRackLocation)) return;

            if (args.Row is MatchedDeviceLocationRow activeRow)
            {
                var currentRackLocation = activeRow.RackLocation;
                if (currentRackLocation == args.NewRackLocation)
                {
                    activeRow.RefreshRackLocationBinding();
                    return;
                }

                // Devices from a default rack location also get new positions where theirs are
                // default; devices from other locations keep their positions as they are.
                bool isDefaultRack = RackFormatter.IsDefaultRackLocation(currentRackLocation);

                var devicesToUpdate = new List<SessionFileDeviceViewModelBase>();
                // The matching devices are copied under the lock, so the setters below run without
                // holding it.
                lock (_devicesLock)
                {
                    devicesToUpdate = _devices
                        .Where(d => RackFormatter.NormalizeToTwoDigits(d.RackLocation) == RackFormatter.NormalizeToTwoDigits(currentRackLocation))
                        .ToList();
                }

                if (isDefaultRack)
                {
                    // Hosting all default devices under a new rack location: preserve existing positions
                    // and give any default position a unique, non-conflicting index.
                    int maxPos;
                    lock (_devicesLock)
                    {
                        // Finds the highest numeric position already used at the target location
                        // by devices that are not being moved; non-numeric positions count as 0,
                        // and an empty target gives 0.
                        maxPos = _devices
                            .Where(d => RackFormatter.NormalizeToTwoDigits(d.RackLocation) == RackFormatter.NormalizeToTwoDigits(args.NewRackLocation)
                                        && !devicesToUpdate.Contains(d))
                            .Select(d => int.TryParse(RackFormatter.NormalizeToTwoDigits(d.RackPosition), out int v) ? v : 0)
                            .DefaultIfEmpty(0)
                            .Max();
                    }
                    // Worked example: if the target already holds positions 02 and 05, maxPos is 5
                    // and default positions become 06, 07 and so on; with an empty target they
                    // start at 01. Math.Max keeps the first index at 1 or more.
                    int nextPosition = Math.Max(1, maxPos + 1);

                    foreach (var device in devicesToUpdate)
                    {
                        device.RackLocation = args.NewRackLocation;
                        if (RackFormatter.IsDefaultPosition(device.RackPosition))
                        {
                            // The D2 format pads to two digits, so 6 becomes 06 and 12 stays 12.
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

                activeRow.RefreshRackLocationBinding();
            }
        }

        /// <summary>
        /// Renders an element to PNG bytes. Measuring with unlimited space and arranging at the
        /// desired size lays the element out at its natural size before rendering. Width and height
        /// are truncated, so 120.7 becomes 120. A null element or a zero-sized result gives an
        /// empty array, and the bitmap is drawn at 96 DPI with premultiplied BGRA pixels.
        /// </summary>
        public static byte[] CaptureElementScreenshot(System.Windows.FrameworkElement element)
        {
            if (element == null) return Array.Empty<byte>();
            element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new System.Windows.Rect(element.DesiredSize));
            element.UpdateLayout();
            int width = (int)element.ActualWidth;
            int height = (int)element.ActualHeight;
            if (width == 0 || height == 0) return Array.Empty<byte>();
            var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(element);
            var png = new System.Windows.Media.Imaging.PngBitmapEncoder();
            png.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(rtb));
            using var ms = new System.IO.MemoryStream();
            png.Save(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// Prepares a chosen session for matching. It enables loading, copies the session's
        /// rack-location name map so later edits to the model do not change it, and replaces the
        /// session-file devices, which rebuilds the session side of every row through the
        /// collection-change handler. A null model changes nothing.
        /// </summary>
        internal void SessionFileSelected(SessionModel model)
        {
            if (model is null) return;
            CanLoadSessionFile = true;
            _sessionFileRackLocationNameMap = model.RackLocationNameMap?.ToDictionary(c => c.Key, c => c.Value) ?? new Dictionary<string, string>();

            _sessionFileDevices.Clear();
            if (model?.Devices?.Any() ?? false)
            {
                _sessionFileDevices.AddRange(model.Devices);
            }

            // Refreshing the default view re-evaluates any sorting or filtering applied to the
            // rows after the swap.
            CollectionViewSource.GetDefaultView(_matchedLocationRows).Refresh();
        }

        /// <summary>
        /// Starts one apply per session device at the same time and completes when all have
        /// finished; WhenAll keeps every failure, and LoadFile reads them from the task's
        /// Exception.
        /// </summary>
        private Task ApplyDeviceClonesAsync(IEnumerable<SessionDevice> deviceClone, CancellationToken ct)
        {
            var tasks = deviceClone.Select(d => ApplyOneCloneAsync(d, ct)).ToList();
            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Applies one session device. The live device at the same normalized rack location and
        /// position is looked up. With none, a virtual device is requested when
        /// AutoCreateVirtualDevices is on; otherwise the status bar is hidden. A live device of a
        /// different architecture is marked Incompatible. Otherwise the clone is written through an
        /// update adapter on the GUI thread, the device is awaited for up to 15 seconds until
        /// stable, and the result is validated. Cancellation is checked before starting and between
        /// stages.
        /// </summary>
        private async Task ApplyOneCloneAsync(SessionDevice sessionDeviceClone, CancellationToken ct)
        {
            if (ct.IsCancellationRequested) return;

            var rackLocation = sessionDeviceClone.SourceDeviceInfo.RackLocation;
            var rackPosition = sessionDeviceClone.SourceDeviceInfo.RackPosition;
            var normalizedLocation = RackFormatter.NormalizeToTwoDigits(rackLocation);
            var normalizedPosition = RackFormatter.NormalizeToTwoDigits(rackPosition);

            SessionFileDeviceViewModelBase? deviceToLoad;
            lock (_devicesLock)
            {
                // Location and position are normalized on both sides, and the first live device
                // whose pair equals the clone's pair is chosen.
                deviceToLoad = _devices.FirstOrDefault(i =>
                    RackFormatter.NormalizeToTwoDigits(i.RackLocation) == normalizedLocation &&
                    RackFormatter.NormalizeToTwoDigits(i.RackPosition) == normalizedPosition);
            }
            MatchedDeviceLocationRow? matchedLocation = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == normalizedLocation);
            // The status cell comes from the row for the clone's location. It is null when there
            // is no row or no entry at that position, and every status update below is then
            // skipped.
            MatchStatusViewModel? matchStatus = matchedLocation?.GetStatusAtPosition(rackPosition);

            ShowMatchStatus(matchStatus);

            if (deviceToLoad is null)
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

            var sourceArch = sessionDeviceClone.SourceDeviceInfo.Architecture;
            var destArch = deviceToLoad.Device.DeviceInfo.Architecture;
            // Architectures are compared before any write, so a mismatched device is never touched
            // by the adapter.
            if (sourceArch != destArch)
            {
                if (matchStatus is not null)
                {
                    // The state is set on the GUI thread because the status object is bound to the
                    // view.
                    await SafeGuiInvoker.InvokeAsync(() =>
                    {
                        // The arch mismatch means no validation will follow — clear the progress
                        // bar and emit a terminal Incompatible state so the UI doesn't stay
                        // stuck on "Validating..." with a zero-filled bar.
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

            // The adapter receives the Apply options as they stand at this moment.
            var adapter = _deviceSessionUpdateAdapterFactoryProvider.Create(sessionDeviceClone,
                deviceToLoad.Device, ApplyPresets, ApplySnapshots, ApplyNetworkConfig);

            bool hadApplyErrors = false;
            await SafeGuiInvoker.InvokeAsync(() =>
            {
                // Update runs on the GUI thread. Its callback reports a fraction, so 0.456 becomes
                // 45 after truncation, and a false result marks the apply as partial.
                var result = adapter.Update(c =>
                {
                    if (matchStatus is not null)
                    {
                        var percentage = (int)(c * 100);
                        matchStatus.MatchProgress = percentage;
                    }
                });
                hadApplyErrors = !result;
            });

            // Cancelling after the write skips both the wait and the validation, leaving the
            // status as the adapter left it.
            if (ct.IsCancellationRequested) return;
            // A cancelled token makes the delays inside throw OperationCanceledException; that
            // exception leaves this method, and LoadFile filters it out when logging.
            bool stable = await WaitForDeviceStableAsync(deviceToLoad.Device, TimeSpan.FromSeconds(15), ct);
            if (!stable)
            {
                // Either the device disconnected mid-wait or it never responded. hadApplyErrors
                // tells us whether some values failed to write.
                if (matchStatus is not null)
                {
                    await SafeGuiInvoker.InvokeAsync(() =>
                    {
                        matchStatus.ShowProgress = false;
                        matchStatus.IsValidating = false;
                        matchStatus.IsValidationResultVisible = true;
                        matchStatus.ValidationStatus = hadApplyErrors ? "Partial apply (not verified)" : "Applied (not verified)";
                        matchStatus.ValidationLevel = StatusLevel.Caution;
                        matchStatus.ValidationTooltip = hadApplyErrors
                            ? "Some values could not be written (session/device mismatch). The device disconnected before the applied values could be verified."
                            : "Values were written to the device but could not be verified. The device disconnected before validation could complete.";
                    });
                }
                return;
            }
            if (ct.IsCancellationRequested) return;

            await ValidateDeviceAfterApplyAsync(sessionDeviceClone, deviceToLoad.Device, matchStatus);
        }

        /// <summary>
        /// Requests a virtual device for the clone and waits until VirtualSupervisor_NewDeviceFound
        /// has applied to it, until 30 seconds pass, or until the load is cancelled. With
        /// normalized values 03 and 07 the key is 0307, the same key the new-device handler builds.
        /// </summary>
        private async Task CreateAndAwaitVirtualDeviceApplyAsync(SessionDevice sessionDeviceClone, string normalizedLocation, string normalizedPosition, CancellationToken ct)
        {
            string key = normalizedLocation + normalizedPosition;
            // RunContinuationsAsynchronously keeps the awaiting code from running inline inside
            // the new-device handler's finally block when that block sets the result.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Registered before the create event is published, so a device that is reported
            // immediately still finds a waiter to release.
            _pendingVirtualApplies[key] = tcs;
            CreateAndUpdateVirtualDevices(sessionDeviceClone);
            // On cancellation the delay completes as cancelled, and WhenAny returns it without
            // throwing, so the cleanup below still runs.
            var delayTask = Task.Delay(TimeSpan.FromSeconds(30), ct);
            var completed = await Task.WhenAny(tcs.Task, delayTask);
            // On timeout or cancellation both entries are dropped, so a virtual device that
            // appears later does not receive this clone.
            if (completed != tcs.Task)
            {
                _pendingVirtualApplies.TryRemove(key, out _);
                _devicesClonesToApply.TryRemove(key, out _);
            }
        }

        /// <summary>
        /// Checks that the device now holds the session values. Devices that cannot synchronize
        /// entities get their status cleared with no result shown. Other devices show a Validating
        /// state, get their list of altered values, and run validation with retries, with progress
        /// and retry updates posted to the dispatcher. The result, or a logged failure, is then
        /// displayed, and the finally block always ends the validating state and makes the result
        /// visible.
        /// </summary>
        private async Task ValidateDeviceAfterApplyAsync(SessionDevice sessionDeviceClone, IDevice device, MatchStatusViewModel? matchStatus)
        {
            if (matchStatus is null) return;

            if (device is not IDeviceEntitiesSynchronizable)
            {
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
                // The options mirror the Apply flags, so only the categories that were written are
                // compared.
                var validationOptions = new SessionValidationOptions
                {
                    IncludeNetworkConfig = ApplyNetworkConfig,
                    IncludePresets = ApplyPresets,
                    IncludeSnapshots = ApplySnapshots
                };
                var appliedValues = _sessionValidationProvider.GetAlteredEntities(sessionDeviceClone, device, validationOptions);
                // Render priority asks the dispatcher to show the applied values ahead of
                // lower-priority work.
                await SafeGuiInvoker.InvokeAsync(() => matchStatus.AppliedValues = appliedValues, dispatcherPriority: System.Windows.Threading.DispatcherPriority.Render);
                var result = await _sessionValidationProvider.ValidateWithRetryAsync(
                    sessionDeviceClone,
                    device,
                    onProgress: (double progress) =>
                    {
                        // BeginInvoke posts without waiting, so validation does not block on the
                        // UI; a progress of 0.5 shows as 50.
                        System.Windows.Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                        {
                            matchStatus.MatchProgress = (int)(progress * 100);
                        }));
                    },
                    onRetry: (int attempt, int mismatchCount) =>
                    {
                        // The onRetry callback may fire off the UI thread, so marshal
                        // the status updates explicitly.
                        System.Windows.Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                        {
                            matchStatus.RetryAttempt = attempt;
                            matchStatus.RetryMismatchCount = mismatchCount;
                            // Shows, for example, Retry 2/3 (4 items) when the second attempt
                            // still finds four mismatches.
                            matchStatus.ValidationStatus = $"Retry {attempt}/3 ({mismatchCount} items)";
                            matchStatus.ValidationLevel = StatusLevel.Warning;
                        }));
                    },
                    options: validationOptions);

                // Marshal the model mutation back to the UI thread.
                var capturedResult = result;
                await SafeGuiInvoker.InvokeAsync(() =>
                {
                    matchStatus.ValidationResult = capturedResult;
                    UpdateValidationDisplay(matchStatus, capturedResult);
                });
            }
            catch (Exception ex)
            {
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
        /// Maps a comparison result to a status text, level and tooltip. Matched gives Success;
        /// DifferencesFound gives Warning with the mismatch count; TimedOut gives Caution. Any
        /// other status gives Caution when the device disconnected and Error otherwise. Where the
        /// provider supplies a message, it replaces the default tooltip.
        /// </summary>
        private void UpdateValidationDisplay(MatchStatusViewModel matchStatus, Daltetia.Host.Infrastructure.Comparison.EntityComparisonResult result)
        {
            switch (result.Status)
            {
                case Daltetia.Host.Infrastructure.Comparison.ComparisonStatus.Matched:
                    matchStatus.ValidationStatus = "Validated";
                    matchStatus.ValidationLevel = StatusLevel.Success;
                    matchStatus.ValidationTooltip = result.StatusMessage ?? "All values match the session file.";
                    break;
                case Daltetia.Host.Infrastructure.Comparison.ComparisonStatus.DifferencesFound:
                    matchStatus.ValidationStatus = $"Mismatches: {result.MismatchCount}";
                    matchStatus.ValidationLevel = StatusLevel.Warning;
                    matchStatus.ValidationTooltip = $"{result.MismatchCount} value(s) differ between the session file and the device. " +
                        "Click for details.";
                    break;
                case Daltetia.Host.Infrastructure.Comparison.ComparisonStatus.TimedOut:
                    // Device became busy or unresponsive after the last retry
                    matchStatus.ValidationStatus = result.IsDisconnected ? "Applied (not verified)" : "Timed Out";
                    matchStatus.ValidationLevel = StatusLevel.Caution;
                    matchStatus.ValidationTooltip = result.IsDisconnected
                        ? "Values were written to the device but could not be verified. The device disconnected before validation could complete."
                        : "Validation timed out waiting for the device to respond. The device may be busy or unreachable.";
                    break;
                default:
                    if (result.IsDisconnected)
                    {
                        matchStatus.ValidationStatus = "Applied (not verified)";
                        matchStatus.ValidationLevel = StatusLevel.Caution;
                        matchStatus.ValidationTooltip = "Values were written to the device but could not be verified. The device disconnected before validation could start.";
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

        // Applying device settings can take a while on slower hardware, causing the device to
        // physically disconnect and reconnect. Because settings are written initially and then
        // validated, we need to ensure that the device has reconnected and stabilized
        // before validating it.
        private static async Task<bool> WaitForDeviceStableAsync(IDevice device, TimeSpan timeout, CancellationToken ct)
        {
            // One stopwatch bounds both loops by the single timeout, so the disconnect wait and
            // the reconnect wait share it rather than each getting the full time.
            var sw = Stopwatch.StartNew();
            bool wasDisconnected = false;

            // FIRST LOOP: Watch for a disconnect, or finish once the device has stayed connected and ready for 5s
            var stableStart = Stopwatch.StartNew();
            // With 200 ms polling, a device that stays connected and becomes ready returns true
            // after about 5 seconds.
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
                    // Device is still connected after 5s and IsReady — no disconnect cycle happened, safe to proceed
                    return true;
                }

                // Task.Delay with the token throws OperationCanceledException on cancellation
                // instead of returning false.
                await Task.Delay(200, ct);
            }

            // Reached when the timeout ends with no disconnect and with no ready state seen after
            // the 5-second mark; the device's final state decides.
            if (!wasDisconnected)
            {
                // Device stayed connected for the whole timeout
                return device.IsConnected() && device.IsReady;
            }

            // SECOND LOOP: Device disconnected, so wait until it is connected and ready again
            // and still connected one second later, within the timeout.
            while (sw.Elapsed < timeout)
            {
                if (ct.IsCancellationRequested) return false;
                // Example: a device that reconnects and is ready at 9 seconds returns true at
                // about 10 seconds if it is still connected. One that drops again during that
                // second keeps being polled until the 15-second mark.
                if (device.IsConnected() && device.IsReady)
                {
                    // Wait a bit more to see if the connection persists (no instant disconnect)
                    await Task.Delay(1000, ct);
                    // Now check again to confirm device has not gone yet
                    if (device.IsConnected())
                    {
                        // The device is stable
                        return true;
                    }
                }

                // Device is not stable yet, so poll again.
                await Task.Delay(200, ct);
            }

            // The timeout expired without a stable reconnect.
            return false;
        }

        /// <summary>
        /// Shows the progress bar at 0 for a new apply; a null status does nothing.
        /// </summary>
        private static void ShowMatchStatus(MatchStatusViewModel? matchStatus)
        {
            if (matchStatus is not null)
            {
                // Reset validation state first — otherwise the terminal result of a previous run
                // against this same device row bleeds into the new apply.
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
        /// Builds the request for a virtual device from the clone's source info and the current
        /// brand, stores the clone under its normalized location-plus-position key, and publishes
        /// the create event; VirtualSupervisor_NewDeviceFound picks up the device that results.
        /// TryAdd keeps any clone already stored under the same key.
        /// </summary>
        private void CreateAndUpdateVirtualDevices(SessionDevice sessionDeviceClone)
        {
            var deviceInfo = sessionDeviceClone!.SourceDeviceInfo;
            var vDeviceInfo = new Host.Infrastructure.Events.NewRackedVirtualDeviceInfo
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

            var key = RackFormatter.NormalizeToTwoDigits(deviceInfo.RackLocation) + RackFormatter.NormalizeToTwoDigits(deviceInfo.RackPosition);
            _devicesClonesToApply.TryAdd(key, sessionDeviceClone);
            // Publishing after the clone is stored lets the new-device handler find it however
            // quickly the device appears.
            _eventAggregator.GetEvent<Host.Infrastructure.Events.CreateVirtualDeviceInRackEvent>().Publish(vDeviceInfo);
        }

        private void Supervisors_AvailabilityChanged(object? sender, EventArgs e)
        {
            AttachToSupervisor();
        }

        /// <summary>
        /// Attaches to both supervisors. The availability handler is removed first, then each
        /// supervisor's current devices are added as view models and its device events are hooked.
        /// </summary>
        private void AttachToSupervisor()
        {
            _supervisors.AvailabilityChanged -= Supervisors_AvailabilityChanged;
            var supervisorVirtual = _supervisors.Virtual;

            supervisorVirtual.DevicesCopy.ForEach(d => AddVirtualVm(d));
            supervisorVirtual.NewDeviceFound += VirtualSupervisor_NewDeviceFound;
            supervisorVirtual.TerminateDevice += VirtualSupervisor_TerminateDevice;

            var supervisorPhysical = _supervisors.Physical;
            supervisorPhysical.DevicesCopy.ForEach(d => AddPhysicalVm(d));
            supervisorPhysical.NewDeviceFound += PhysicalSupervisor_NewDeviceFound;
            supervisorPhysical.NewFallbackDeviceFound += PhysicalSupervisor_NewFallbackDeviceFound;
            supervisorPhysical.TerminateDevice += PhysicalSupervisor_TerminateDevice;
            supervisorPhysical.FirmwareUpdateRequired += PhysicalSupervisor_FirmwareUpdateReqired;
        }

        /// <summary>
        /// Returns the first view model of type T whose device is the same object as the given one;
        /// with interface operands, == is a reference comparison. Returns null when none matches.
        /// </summary>
        private T? GetMatching<T>(IDevice device) where T : SessionFileDeviceViewModelBase
        {
            lock (_devicesLock)
            {
                return _devices?.OfType<T>()?.FirstOrDefault(f => f.Device == device);
            }
        }

        private void PhysicalSupervisor_FirmwareUpdateReqired(object? sender, FirmwareUpdateRequiredEventArgs e)
        {
            AddPhysicalVmRequiringFirmwareUpdate(e.Device);
        }

        /// <summary>
        /// Removing the view model raises the collection change that takes it out of its row; it is
        /// then disposed while the lock is still held.
        /// </summary>
        private void VirtualSupervisor_TerminateDevice(object? sender, TerminateDeviceEventArgs e)
        {
            var match = GetMatching<VirtualSessionFileDeviceViewModel>(e.Device);
            if (match is null) return;
            lock (_devicesLock)
            {
                _devices.Remove(match);
                match.Dispose();
            }
        }

        private void PhysicalSupervisor_TerminateDevice(object? sender, TerminateDeviceEventArgs e)
        {
            var match = GetMatching<PhysicalSessionFileDeviceViewModel>(e.Device);
            if (match is null) return;
            lock (_devicesLock)
            {
                _devices.Remove(match);
                match.Dispose();
            }
        }

        private void PhysicalSupervisor_NewFallbackDeviceFound(object? sender, NewFallbackDeviceFoundEventArgs e)
        {
            AddPhysicalVm(e.Device);
        }

        private void PhysicalSupervisor_NewDeviceFound(object? sender, NewDeviceFoundEventArgs e)
        {
            AddPhysicalVm(e.Device);
        }

        /// <summary>
        /// Loads the selected session and applies it to the devices. It returns early without a
        /// selection, while a load is already running, or when the reader yields nothing. As an
        /// async void method, any exception escaping the try does not return to the command. Apply
        /// failures other than cancellations are logged, and the finally block always resets the
        /// loading flags and drops the token source.
        /// </summary>
        private async void LoadFile()
        {
            if (_workspaceSessionViewModel.SelectedSessionItem is null || _isLoadingSession)
                return;

            var sessionModel = _workspaceSessionViewModel.SelectedSessionItem as SessionModel;
            var sessionReadModel = _sessionFileReader.Load(_workspaceSessionViewModel.SelectedSessionItem.Id);
            if (sessionReadModel is null)
                return;

            _loadCts = new CancellationTokenSource();
            IsLoadingSession = true;
            try
            {
                // With AutoDeleteVirtualDevices, every current virtual device is terminated before
                // the apply, and its status bar is reset. A snapshot is walked so the removal
                // events cannot change the list during the loop.
                if (AutoDeleteVirtualDevices)
                {
                    List<SessionFileDeviceViewModelBase> devicesSnapshot;
                    lock (_devicesLock)
                    {
                        devicesSnapshot = _devices.ToList();
                    }
                    foreach (var device in devicesSnapshot)
                    {
                        if (device is VirtualSessionFileDeviceViewModel vDevice)
                        {
                            _removeVirtualDeviceCommand.Execute(vDevice);
                            var containerRow = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == vDevice.RackLocation);
                            var matchStatus = containerRow?.GetStatusAtPosition(vDevice.RackPosition);
                            HideMatchStatus(matchStatus);
                        }
                    }
                }

                // Database files, legacy key migration and rack names are all applied, in this
                // order, before any device apply starts.
                _databaseGatherer.ApplyFiles(sessionReadModel.SessionDatabaseFiles);
                // Clones without source info are skipped; each remaining clone contributes its
                // handle, rack location, position, model number and interface number.
                _driveModuleSessionInfoProvider.MigrateLegacyKeysToRackBased(
                    sessionReadModel.SessionDevices
                        .Where(d => d?.SourceDeviceInfo is not null)
                        .Select(d => (d.SourceDeviceInfo.DeviceHandle, d.SourceDeviceInfo.RackLocation, d.SourceDeviceInfo.RackPosition, d.SourceDeviceInfo.ModelNo, d.SourceDeviceInfo.InterfaceNo))
                        .ToList());
                _rackLocationNameMapProvider.UpdateNames(sessionReadModel.RackLocationNameMap);

                var applyTask = ApplyDeviceClonesAsync(sessionReadModel.SessionDevices, _loadCts.Token);
                try
                {
                    // Awaiting rethrows only one exception, so the catch reads the task's
                    // Exception to see the whole set.
                    await applyTask;
                }
                catch
                {
                    // Cancellation faults are filtered out, so a cancelled load with no other
                    // failures logs nothing; a task that ended purely cancelled has a null
                    // Exception and is treated the same way.
                    var exceptions = applyTask.Exception?.Flatten().InnerExceptions.Where(e => e is not OperationCanceledException).ToList();
                    if (exceptions is not null && exceptions.Count > 0)
                    {
                        _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                        {
                            Title = "Session Apply Exception",
                            Details = "One or more session-device applies failed",
                            Exception = applyTask.Exception!
                        });
                    }
                }

                // These events and the loaded notice are also published after a cancellation or a
                // partial failure, because the catch does not return.
                _eventAggregator.GetEvent<Host.Infrastructure.Events.SessionDeviceClonesAppliedEvent>().Publish();
                _eventAggregator.GetEvent<Host.Infrastructure.Events.SessionPositionsAppliedEvent>().Publish();
                if (sessionModel is not null) _workspaceSessionViewModel.NotifySessionLoaded(sessionModel);
            }
            finally
            {
                IsLoadingSession = false;
                IsCancelWarningVisible = false;
                _loadCts?.Dispose();
                _loadCts = null;
            }
        }

        /// <summary>
        /// Resets progress to 0 and hides the bar; a null status does nothing.
        /// </summary>
        private static void HideMatchStatus(MatchStatusViewModel? matchStatus)
        {
            if (matchStatus is not null)
            {
                SafeGuiInvoker.TryInvoke(() =>
                {
                    matchStatus.MatchProgress = 0;
                    matchStatus.ShowProgress = false;
                });
            }
        }

        /// <summary>
        /// Returns the existing view model for the device, or creates one on the GUI thread; adding
        /// it raises the collection change that places it in a row.
        /// </summary>
        private VirtualSessionFileDeviceViewModel AddVirtualVm(IDevice device)
        {
            var match = GetMatching<VirtualSessionFileDeviceViewModel>(device);
            if (match is not null)
                return match;

            return SafeGuiInvoker.Invoke(() =>
            {
                var vm = new VirtualSessionFileDeviceViewModel(_deviceSessionCloneProvider, _eventAggregator, _rackPositionCoordinator) { Device = device };
                lock (_devicesLock)
                {
                    _devices.Add(vm);
                }
                return vm;
            });
        }

        /// <summary>
        /// Creates the physical view model through the export factory on the GUI thread and keeps
        /// its lifetime context for Dispose. A device that already has a view model is skipped, so
        /// repeated found events do not duplicate it.
        /// </summary>
        private void AddPhysicalVm(IDevice device)
        {
            var match = GetMatching<PhysicalSessionFileDeviceViewModel>(device);
            if (match is not null)
                return;

            SafeGuiInvoker.TryInvoke(() =>
            {
                var vmContext = _physicalDeviceViewModelFactory.CreateExport();
                _physicalDeviceExports.Add(vmContext);
                var vm = vmContext.Value;
                vm.Device = device;
                lock (_devicesLock)
                {
                    _devices.Add(vm);
                }
            });
        }

        /// <summary>
        /// Handles the firmware-update event with the same steps as AddPhysicalVm.
        /// </summary>
        private void AddPhysicalVmRequiringFirmwareUpdate(IDevice device)
        {
            var match = GetMatching<PhysicalSessionFileDeviceViewModel>(device);
            if (match is not null)
                return;

            SafeGuiInvoker.TryInvoke(() =>
            {
                var vmContext = _physicalDeviceViewModelFactory.CreateExport();
                _physicalDeviceExports.Add(vmContext);
                var vm = vmContext.Value;
                vm.Device = device;
                lock (_devicesLock)
                {
                    _devices.Add(vm);
                }
            });
        }

        // The void async form is deliberate: the apply for a device that matches a pending
        // session clone runs in the background so the supervisor's event thread is not blocked.
        private async void VirtualSupervisor_NewDeviceFound(object? sender, NewDeviceFoundEventArgs e)
        {
            // The view model is added first, so the device's row exists before its status is
            // looked up.
            AddVirtualVm(e.Device);

            var rackLocation = RackFormatter.NormalizeToTwoDigits(e.Device.Layout.RackLocation?.Value);
            var rackPosition = RackFormatter.NormalizeToTwoDigits(e.Device.Layout.RackPosition?.Value);

            // Built from the same normalized values as the key in CreateAndUpdateVirtualDevices; a
            // device with no pending clone is only added.
            var key = rackLocation + rackPosition;

            // Atomically consume the clone: two events racing for the same key
            // must not both observe it.
            if (_devicesClonesToApply.TryRemove(key, out var sessionDeviceClone))
            {
                try
                {
                    var matchedLocation = _matchedLocationRows.FirstOrDefault(c => c.RackLocation == rackLocation);
                    var matchStatus = matchedLocation?.GetStatusAtPosition(rackPosition);

                    var adapter = _deviceSessionUpdateAdapterFactoryProvider.Create(sessionDeviceClone,
                        e.Device, ApplyPresets, ApplySnapshots, ApplyNetworkConfig);

                    ShowMatchStatus(matchStatus);
                    await SafeGuiInvoker.InvokeAsync(() =>
                    {
                        // This path writes the values and hides the progress bar, with no
                        // stability wait or validation, unlike ApplyOneCloneAsync.
                        adapter.Update(c =>
                        {
                            if (matchStatus is not null)
                            {
                                var percentage = (int)(c * 100);
                                matchStatus.MatchProgress = percentage;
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
                    // Runs after a failure too, releasing the waiter in
                    // CreateAndAwaitVirtualDeviceApplyAsync; if that waiter has already timed out
                    // and removed its entry, nothing is released.
                    if (_pendingVirtualApplies.TryRemove(key, out var tcs))
                    {
                        tcs.TrySetResult(true);
                    }
                }
            }
        }

        /// <summary>
        /// Tears down in order. It unhooks and disposes each live view model under the lock,
        /// releases the export contexts, disposes every row, and detaches from the supervisor and
        /// collection events. A second call returns at once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            lock (_devicesLock)
            {
                foreach (var device in _devices)
                {
                    if (device.Device?.Layout?.RackLocation is not null)
                        device.Device.Layout.RackLocation.PropertyChanged -= RackLocationUpdate;
                    if (device.Device?.Layout?.RackPosition is not null)
                        device.Device.Layout.RackPosition.PropertyChanged -= RackPositionUpdate;
                    device.Dispose();
                }
                // Clear raises a Reset, which the still-attached change handler ignores because it
                // carries no items.
                _devices.Clear();
            }

            // Disposing each context releases the physical view model created through the export
            // factory.
            foreach (var exportContext in _physicalDeviceExports)
            {
                exportContext.Dispose();
            }
            _physicalDeviceExports.Clear();

            foreach (var container in _matchedLocationRows)
            {
                container.Dispose();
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

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
