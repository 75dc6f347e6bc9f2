/*
 * Keeps one shared list of device view models for physical and virtual devices and shows it as two
 * live-filtered, grouped and sorted views. One view holds devices whose rack location is blank or
 * contains "00"; the other holds devices with a set rack location. Supervisor events add, replace
 * or remove view models under a shared lock, mostly inside work handed to SafeGuiInvoker, and a
 * delayed check refreshes the views when their contents drift from the list. Current-item changes
 * in either view publish selection events through the event aggregator. Drag-and-drop and rename
 * commands rewrite rack locations and positions, which live shaping then regroups; Dispose
 * detaches handlers and disposes every lifetime context it created.
 */
namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Host.Infrastructure;
    using Host.Infrastructure.Commands;
    using Host.Infrastructure.Events;
    using Host.Infrastructure.Providers;

    using Converters;
    using Commands;

    using Daltetia.Data;
    using Daltetia.Diagnostics;
    using Daltetia.IO;
    using Daltetia.Session;

    using CountlyAnalytics;

    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;

    using GongSolutions.Wpf.DragDrop;

    using Providers;

    /// <summary>
    /// Shared MEF part that owns the device view models it creates through export factories and
    /// acts as the drop target for device cards. It must be disposed to unhook its supervisor and
    /// device events.
    /// </summary>
    [Export(typeof(AllDevicesViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AllDevicesViewModel : BindableBase, IDisposable, IDropTarget
    {
        private readonly GroupsContributionModelsCollection _contribution;
        private readonly GroupsSupervisorProvider _groupies;
        private readonly RackLocationNameMapProvider _rackLocationNameMapProvider;
        private readonly ICommand _noItemsSelectedCommand;
        private readonly DelegateCommand<DeviceViewModelBase> _oneItemSelectedCommand;
        private readonly DelegateCommand<List<DeviceViewModelBase>> _multipleItemsSelectedCommand;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Guards _devices and both lifetime-context lists. It is also registered with WPF
        /// collection synchronization, so writers to _devices take it before changing the list.
        /// </summary>
        private readonly object _devicesLock = new object();
        private readonly AttachedDeviceSupervisors _attachedDevicesSupervisors;
        private readonly ObservableCollection<DeviceViewModelBase> _devices;
        private readonly VirtualDeviceBindingConfigurationViewModel _virtualDeviceBindingConfiguration;
        private AllDevicesViewModelView _view;
        /// <summary>
        /// Set once by StartUp; the start command can execute only while this is false.
        /// </summary>
        private bool _started;
        private readonly DelegateCommand _startCommand;
        private readonly DelegateCommand _sortCommand;
        private readonly DelegateCommand<VirtualDeviceViewModel> _removeVirtualDeviceCommand;
        private readonly ExportFactory<IDeviceLogsQueryProvider> _deviceLogsQueryProvider;
        private readonly ExportFactory<PhysicalDeviceViewModel> _physicalDeviceViewModelFactory;
        private readonly AvailableDeviceSupervisor _availableDeviceSupervisor;
        private readonly ExportFactory<VirtualDeviceViewModel> _virtualDeviceViewModelFactory;
        private bool _isDisposed;
        private readonly IDeviceRemovalSelectionPolicy _deviceReselectionPolicy;
        private readonly IDeviceAddedSelectionPolicy _virtualSelectionPolicy;
        /// <summary>
        /// Read when a virtual view model is added. AttachToSupervisor swaps it between the no-op
        /// policy and the injected one.
        /// </summary>
        private IDeviceAddedSelectionPolicy _currentVirtualSelectionPolicy;
        /// <summary>
        /// Lifetime contexts for the view models created here. Removing a device disposes its
        /// matching context, and Dispose disposes whatever is left in both lists.
        /// </summary>
        private readonly List<ExportLifetimeContext<VirtualDeviceViewModel>> _virtualDevices;
        private readonly List<ExportLifetimeContext<PhysicalDeviceViewModel>> _physicalDevices;

        /// <summary>
        /// Property names used by the filters, grouping and sort descriptions, so they must match
        /// DeviceViewModelBase property names for the views to resolve them.
        /// </summary>
        private const string RackLocationProperty = "RackLocation";
        private const string RackPositionProperty = "RackPosition";

        /// <summary>
        /// Source for LocatedDevices; _unlocatedDevicesViewSrc further down is the source for
        /// UnlocatedDevices.
        /// </summary>
        private readonly CollectionViewSource _locatedDevicesViewSrc;

        /// <summary>
        /// Builds both views before any device is added, so the filters and grouping see every
        /// insert. It then seeds discovered devices, attaches to the supervisors when they are
        /// available, and wires the commands and aggregator subscriptions.
        /// </summary>
        [ImportingConstructor]
        public AllDevicesViewModel(
            IEventAggregator eventAggregator,
            AttachedDeviceSupervisors attachedSupervisors,
            AvailableDeviceSupervisor availableDeviceSupervisor,
            ExportFactory<IDeviceLogsQueryProvider> deviceLogsQueryProvider,
            ExportFactory<PhysicalDeviceViewModel> physicalDeviceViewModelFactory,
            ExportFactory<VirtualDeviceViewModel> virtualDeviceViewModelFactory,
            GroupsContributionModelsCollection contribution,
            GroupsSupervisorProvider groupies,
            RackLocationNameMapProvider rackLocationNameMapProvider,
            LocateDeviceCommand locateDeviceCommand,
            ShowVirtualDevicesFlyoutCommand showVirtualDevicesCommand,
            ShowNetworkViewCommand showNetworkViewCommand,
            IDeviceRemovalSelectionPolicy deviceRemovalSelectionPolicy,
            [Import("virtual.device.added.selection.policy")] IDeviceAddedSelectionPolicy virtualSelectionPolicy,
            VirtualDeviceBindingConfigurationViewModel VirtualDeviceBindingConfiguration,
            IDeviceConnectionSessionInfoProvider connectionSessionInfoProvider)
        {
            _virtualDeviceViewModelFactory = virtualDeviceViewModelFactory;
            _virtualDevices = new List<ExportLifetimeContext<VirtualDeviceViewModel>>();
            _physicalDevices = new List<ExportLifetimeContext<PhysicalDeviceViewModel>>();
            _virtualSelectionPolicy = virtualSelectionPolicy;
            ShowVirtualDevicesCommand = showVirtualDevicesCommand;
            ShowNetworkViewCommand = showNetworkViewCommand;
            RenameRackLocationCommand = new DelegateCommand<RenameRackLocationArgs>(OnRenameRackLocation, CanRenameRackLocation);
            RenameWholeRackLocationCommand = new DelegateCommand<RenameRackLocationArgs>(OnRenameWholeRackLocation);
            SelectWholeRackCommand = new DelegateCommand<CollectionViewGroup>(OnSelectWholeRack);

            _deviceReselectionPolicy = deviceRemovalSelectionPolicy;
            LocateDeviceCommand = locateDeviceCommand;
            _contribution = contribution;
            _groupies = groupies;
            _rackLocationNameMapProvider = rackLocationNameMapProvider;
            _devices = new ObservableCollection<DeviceViewModelBase>();
            _eventAggregator = eventAggregator;
            _deviceLogsQueryProvider = deviceLogsQueryProvider;
            _physicalDeviceViewModelFactory = physicalDeviceViewModelFactory;
            _attachedDevicesSupervisors = attachedSupervisors;
            _availableDeviceSupervisor = availableDeviceSupervisor;
            _devices = new ObservableCollection<DeviceViewModelBase>();
            _virtualDeviceBindingConfiguration = VirtualDeviceBindingConfiguration;
            // Lets the WPF views read _devices while other threads change it, as long as those
            // writers hold _devicesLock. The views bind to this collection itself.
            BindingOperations.EnableCollectionSynchronization(_devices, _devicesLock);
            // Hooks RackLocationReceived on each view model that enters the list, including those
            // seeded later in this constructor.
            _devices.CollectionChanged += Devices_CollectionChanged;

            // Live filtering on RackLocation moves a device between the two views as soon as its
            // location changes, with no Refresh needed.
            _unlocatedDevicesViewSrc = new CollectionViewSource
            {
                Source = _devices,
                IsLiveFilteringRequested = true,
                LiveFilteringProperties = { RackLocationProperty }
            };
            UnlocatedDevices = _unlocatedDevicesViewSrc.View;
            // Only devices that pass RackLocationIsDefault appear here. The located view uses the
            // exact complement, so each device sits in exactly one of the two views.
            _unlocatedDevicesViewSrc.Filter += RackLocationIsDefault;
            // Removals from this view clear the device's IsSelected flag and re-raise
            // HasUnlocatedDevices.
            UnlocatedDevices.CollectionChanged += UnlocatedDevices_CollectionChanged;
            AddDeviceGroupingAndSorting(_unlocatedDevicesViewSrc);

            _locatedDevicesViewSrc = new CollectionViewSource
            {
                Source = _devices,
                IsLiveFilteringRequested = true,
                LiveFilteringProperties = { RackLocationProperty }
            };
            LocatedDevices = _locatedDevicesViewSrc.View;
            _locatedDevicesViewSrc.Filter += RackLocationIsSet;
            LocatedDevices.CollectionChanged += LocatedDevices_CollectionChanged;
            AddDeviceGroupingAndSorting(_locatedDevicesViewSrc);

            View = AllDevicesViewModelView.Starting;

            // Only devices whose handle is on the session snapshot's green list are seeded. The
            // hash set makes each lookup in the loop below constant time.
            var greenDevices = connectionSessionInfoProvider.Fetch().GetSnapshot().GreenList.ToHashSet();

            // Keeps the first discovered entry per DeviceHandle, so a handle reported twice yields
            // one view model. Each entry is added with canSelect false as a discovered-only
            // device.
            _availableDeviceSupervisor.DiscoveredDevicesCopy()
                .GroupBy(d => d.DeviceHandle)
                .Select(g => g.First())
                .ToList()
                .ForEach(d =>
                {
                    if (!greenDevices.Contains(d.DeviceHandle)) return;
                    var device = new DiscoveredOnlyDevice(d);
                    this.AddPhysicalVm(device, false);
                });

            // If the virtual supervisor does not exist yet, attaching waits for an availability
            // change. Otherwise attaching happens now and the handler is dropped again;
            // AttachToSupervisor also removes it, so attaching happens once.
            _attachedDevicesSupervisors.AvailabilityChanged += Supervisors_AvailabilityChanged;

            if (_attachedDevicesSupervisors.Virtual != null)
            {
                _attachedDevicesSupervisors.AvailabilityChanged -= Supervisors_AvailabilityChanged;
                this.AttachToSupervisor();
            }
            // UnlocatedDevices is paired with UnlocatedSelectedDeviceChanged and LocatedDevices with
            // LocatedSelectedDeviceChanged. Dispose detaches these same pairs, so change both
            // places together.
            UnlocatedDevices.CurrentChanged += UnlocatedSelectedDeviceChanged;
            LocatedDevices.CurrentChanged += LocatedSelectedDeviceChanged;
            // StartUp can run only once, because the predicate turns false after _started is set
            // and the command is re-queried.
            _startCommand = new DelegateCommand(this.StartUp, () => !_started);
            // Each sort press advances the session's sort algorithm and reapplies it to both
            // views.
            _sortCommand = new DelegateCommand(() =>
            {
                CurrentSessionConfiguration.StepSortAlgorithm();
                this.ApplySortOrder();
            });
            _removeVirtualDeviceCommand = new DelegateCommand<VirtualDeviceViewModel>(vm =>
            {
                vm.TerminateDevice();
            });

            // Focus requests are handled on the UI thread. Each one moves the unlocated view's
            // current item to the matching view model.
            eventAggregator.GetEvent<BringDeviceIntoFocusInDeviceSetupViewEvent>()
                .Subscribe(p => this.BringIntoFocus(p), ThreadOption.UIThread);

            var deviceSelectedEvent = eventAggregator.GetEvent<DeviceSelectedEvent>();
            // The three selection commands publish through events fetched once here, so every
            // execution reuses the same event instances.
            _oneItemSelectedCommand = new DelegateCommand<DeviceViewModelBase>(vm => vm.PublishForDevice(deviceSelectedEvent));

            var multipleDeviceSelectedEvent = eventAggregator.GetEvent<MultipleDevicesSelectedEvent>();
            _multipleItemsSelectedCommand = new DelegateCommand<List<DeviceViewModelBase>>(vms => DeviceViewModelBase.PublishForDevices(multipleDeviceSelectedEvent, vms));

            var noDevicesSelectedEvent = eventAggregator.GetEvent<NoDevicesSelectedEvent>();
            _noItemsSelectedCommand = new DelegateCommand(() => noDevicesSelectedEvent.Publish());

            // Select moves the unlocated view's current item. Through
            // UnlocatedSelectedDeviceChanged, that in turn publishes the selection events.
            ShowSetupCommand = new DelegateCommand<DeviceViewModelBase>(Select);
            // The bool is written straight into each device's setting Value. Wake writes false and
            // Sleep writes true, while Mute writes true and Unmute writes false (MuteState reads a
            // true Muteall as muted).
            eventAggregator.GetEvent<DeviceViewFunctionCalledEvent>().Subscribe(v =>
            {
                // Any function value not listed below is ignored.
                switch (v)
                {
                    case DeviceViewFunctions.Sort:
                        _sortCommand.Execute();
                        break;
                    case DeviceViewFunctions.WakeAll:
                        this.SetSleepAll(false);
                        break;
                    case DeviceViewFunctions.SleepAll:
                        this.SetSleepAll(true);
                        break;
                    case DeviceViewFunctions.UnmuteAll:
                        this.SetMuteAll(false);
                        break;
                    case DeviceViewFunctions.MuteAll:
                        this.SetMuteAll(true);
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Toggles a rack group's selection. If any member is unselected, all members become
        /// selected; otherwise all become unselected. Devices outside the group are deselected
        /// either way. For example, a group with one of three members selected ends with all three
        /// selected, and a second press clears them.
        /// </summary>
        private void OnSelectWholeRack(CollectionViewGroup cvg)
        {
            var devices = cvg.Items.OfType<DeviceViewModelBase>().ToList();

            var setSelectionsState = devices.Any(dvm => !dvm.IsSelected);

            devices.ForEach(dvm => dvm.IsSelected = setSelectionsState);

            _devices.Except(devices).ToList().ForEach(dvm => dvm.IsSelected = false);
        }

        private void UnlocatedDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ClearIsSelectedOnListMove(e);
            RaisePropertyChanged(nameof(HasUnlocatedDevices));
        }

        private void LocatedDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ClearIsSelectedOnListMove(e);
        }

        /// <summary>
        /// A view raises Remove when live filtering moves a device out of it, so a device crossing
        /// between the lists loses its IsSelected flag. Other actions, including Reset, leave the
        /// flags untouched.
        /// </summary>
        private static void ClearIsSelectedOnListMove(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Remove || e.OldItems == null) return;
            foreach (var dpm in e.OldItems.OfType<DeviceViewModelBase>()) dpm.IsSelected = false;
        }

        /// <summary>
        /// Moves every device of a group to the new location name. Devices whose position counts as
        /// default get consecutive two-digit positions after the highest position already in use,
        /// either at the target location or within the group.
        /// </summary>
        private void OnRenameWholeRackLocation(RenameRackLocationArgs args)
        {
            if (args?.Group == null) return;

            var devices = args.Group.Items.OfType<DeviceViewModelBase>().ToList();
            if (devices.Count == 0) return;

            var hasUncategorized = devices.Any(d =>
                RackFormatter.IsDefaultPosition(d.RackPosition));

            if (hasUncategorized)
            {
                // Highest position among devices already at the target location but outside this
                // group. Unparsable positions count as 0, and no matching devices gives 0.
                int maxExisting = _devices
                    .Where(d => RackFormatter.NormalizeToTwoDigits(d.RackLocation) == RackFormatter.NormalizeToTwoDigits(args.NewName))
                    .Where(d => !devices.Contains(d))
                    .Select(d => { int.TryParse(RackFormatter.NormalizeToTwoDigits(d.RackPosition), out int p); return p; })
                    .DefaultIfEmpty(0)
                    .Max();

                int maxRenamed = devices
                    .Where(d => !RackFormatter.IsDefaultPosition(d.RackPosition))
                    .Select(d => { int.TryParse(RackFormatter.NormalizeToTwoDigits(d.RackPosition), out int p); return p; })
                    .DefaultIfEmpty(0)
                    .Max();

                // Example: other devices at the target sit at 02 and 05, and a group member holds
                // 04. That gives maxExisting 5 and maxRenamed 4, so nextPos starts at 6 and the
                // default-position members receive "06" and "07" in group order. With nothing
                // placed anywhere, numbering starts at 1.
                int nextPos = Math.Max(1, Math.Max(maxExisting, maxRenamed) + 1);

                foreach (var device in devices)
                {
                    device.RackLocation = args.NewName;

                    if (RackFormatter.IsDefaultPosition(device.RackPosition))
                    {
                        device.RackPosition = nextPos.ToString("D2");
                        nextPos++;
                    }
                }
            }
            else
            {
                // When every position is already set, only the location changes and positions are
                // kept as they are.
                foreach (var device in devices)
                {
                    device.RackLocation = args.NewName;
                }
            }
        }

        /// <summary>
        /// Uses the same "00" test as the unlocated filter, so the unlocated group cannot be
        /// renamed. A null group or a blank name also disables the command.
        /// </summary>
        private bool CanRenameRackLocation(RenameRackLocationArgs args)
        {
            var name = args?.Group?.Name?.ToString().Trim();
            return !string.IsNullOrWhiteSpace(name) && !name.Contains("00");
        }

        /// <summary>
        /// Changes no device. The name map provider receives a one-entry map from the first
        /// device's RackLocation to the new name.
        /// </summary>
        private void OnRenameRackLocation(RenameRackLocationArgs args)
        {
            if (args?.Group == null) return;

            var device =
                args.Group.Items.OfType<DeviceViewModelBase>().FirstOrDefault();

            _rackLocationNameMapProvider.UpdateNames(new Dictionary<string, string> { { device.RackLocation, args.NewName } });
        }

        private void RackLocationIsDefault(object sender, FilterEventArgs e)
        {
            if (e.Item is DeviceViewModelBase dvm)
            {
                e.Accepted = RackLocationIsDefault(dvm);
            }
        }

        /// <summary>
        /// A blank location, a whitespace location or any text containing "00" counts as no
        /// location. RackLocationIsSet returns the exact opposite.
        /// </summary>
        private bool RackLocationIsDefault(DeviceViewModelBase dvm)
        {
            var location = dvm.RackLocation;
            return string.IsNullOrWhiteSpace(location)
                || location.Contains("00");
        }

        private void RackLocationIsSet(object sender, FilterEventArgs e)
        {
            if (e.Item is DeviceViewModelBase dvm)
            {
                e.Accepted = RackLocationIsSet(dvm);
            }
        }

        private bool RackLocationIsSet(DeviceViewModelBase dvm)
        {
            var location = dvm.RackLocation;

            return !string.IsNullOrWhiteSpace(location)
                && !location.Contains("00");
        }

        /// <summary>
        /// Groups by rack location and sorts by location, then position. Live grouping and sorting
        /// re-place a device whenever either property changes, so results from renames and
        /// drag-and-drop show without a Refresh.
        /// </summary>
        private static void AddDeviceGroupingAndSorting(CollectionViewSource cvs)
        {
            cvs.GroupDescriptions.Add(new PropertyGroupDescription(RackLocationProperty));
            cvs.SortDescriptions.Add(new SortDescription(RackLocationProperty, ListSortDirection.Ascending));
            cvs.SortDescriptions.Add(new SortDescription(RackPositionProperty, ListSortDirection.Ascending));
            if (cvs.View is ICollectionViewLiveShaping liveView)
            {
                liveView.LiveGroupingProperties.Add(RackLocationProperty);
                liveView.IsLiveGrouping = true;

                liveView.LiveSortingProperties.Add(RackLocationProperty);
                liveView.LiveSortingProperties.Add(RackPositionProperty);
                liveView.IsLiveSorting = true;

                liveView.IsLiveFiltering = true;
                liveView.LiveFilteringProperties.Add(RackLocationProperty);
            }
        }

        public DelegateCommand<List<DeviceViewModelBase>> MultipleItemsSelectedCommand => _multipleItemsSelectedCommand;

        public DelegateCommand<DeviceViewModelBase> OneItemSelectedCommand => _oneItemSelectedCommand;

        /// <summary>
        /// Runs only when availability changed before the virtual supervisor existed.
        /// </summary>
        private void Supervisors_AvailabilityChanged(object sender, EventArgs e)
        {
            this.AttachToSupervisor();
        }

        /// <summary>
        /// Removes the availability handler first, so attaching happens once. The supervisor's
        /// current virtual devices are handed to AddVirtualVm while the no-op policy is installed.
        /// The injected policy is restored before this method returns, and each add reads the
        /// policy field when its dispatched work runs.
        /// </summary>
        private void AttachToSupervisor()
        {
            _attachedDevicesSupervisors.AvailabilityChanged -= Supervisors_AvailabilityChanged;

            var virtualSupervisor = _attachedDevicesSupervisors.Virtual;
            _currentVirtualSelectionPolicy = new NoSelectionPolicy();
            virtualSupervisor.DevicesCopy.ForEach(d => AddVirtualVm(d));
            virtualSupervisor.NewDeviceFound += VirtualSupervisor_NewDeviceFound;
            virtualSupervisor.NewFallbackDeviceFound += VirtualSupervisor_NewFallbackDeviceFound;
            virtualSupervisor.TerminateDevice += VirtualSupervisor_TerminateDevice;
            virtualSupervisor.ConnectionRejected += VirtualSupervisor_ConnectionRejected;

            var physicalSupervisor = _attachedDevicesSupervisors.Physical;
            _currentVirtualSelectionPolicy = _virtualSelectionPolicy;
            physicalSupervisor.NewDeviceFound += PhysicalSupervisor_NewDeviceFound;
            physicalSupervisor.NewFallbackDeviceFound += PhysicalSupervisor_NewFallbackDeviceFound;
            physicalSupervisor.TerminateDevice += PhysicalSupervisor_TerminateDevice;
            physicalSupervisor.ConnectionRejected += PhysicalSupervisor_ConnectionRejected;
            physicalSupervisor.FirmwareUpdateRequired += PhysicalSupervisor_FirmwareUpdateReqired;
        }

        /// <summary>
        /// Ignores null devices and devices with no view model in the list.
        /// </summary>
        private void BringIntoFocus(IDevice device)
        {
            if (device == null)
            {
                return;
            }

            var vm = GetMatchingViewModel(device);
            if (vm != null)
            {
                this.Select(vm);
            }
        }

        public ICommand NoItemsSelectedCommand => _noItemsSelectedCommand; 

        /// <summary>
        /// Clears every device's IsSelected flag when a click lands on the ListBox but outside any
        /// item container. The parameter must be the ListBox itself, and a new command object is
        /// returned on each read.
        /// </summary>
        public ICommand BackgroundClickCommand => new DelegateCommand<object>(param =>
        {
            if (param is ListBox listBox && Mouse.PrimaryDevice?.DirectlyOver is DependencyObject dep)
            {
                var container = ItemsControl.ContainerFromElement(listBox, dep);
                if (container == null)
                {
                    if (listBox.DataContext is AllDevicesViewModel session)
                    {
                        _devices.ToList().ForEach(dvm => dvm.IsSelected = false);
                    }
                }
            }
        });

        /// <summary>
        /// Both lookups take _devicesLock, so they can run while other threads add or remove items.
        /// The first view model whose IsForDevice matches is returned.
        /// </summary>
        private DeviceViewModelBase GetMatchingViewModel(IDevice device)
        {
            lock (_devicesLock)
            {
                return _devices?.FirstOrDefault(vm => vm.IsForDevice(device));
            }
        }

        /// <summary>
        /// Filters by concrete type, so a physical lookup never returns a virtual view model, and
        /// the reverse.
        /// </summary>
        private T GetMatching<T>(IDevice device) where T : DeviceViewModelBase
        {
            lock (_devicesLock)
            {
                return _devices?.OfType<T>().FirstOrDefault(vm => vm.IsForDevice(device));
            }
        }

        public LocateDeviceCommand LocateDeviceCommand { get; }
        public DelegateCommand<DeviceViewModelBase> ShowSetupCommand { get; internal set; }

        public ICommand RemoveVirtualDeviceCommand => _removeVirtualDeviceCommand;

        public ICommand StartCommand => _startCommand;

        public ShowVirtualDevicesFlyoutCommand ShowVirtualDevicesCommand { get; }

        public ShowNetworkViewCommand ShowNetworkViewCommand { get; }

        public ICommand RenameRackLocationCommand { get; }

        public ICommand RenameWholeRackLocationCommand { get; }

        public ICommand SelectWholeRackCommand { get; }

        public AllDevicesViewModelView View
        {
            get => _view;
            set => SetProperty(ref _view, value);
        }

        private object _unlocatedDevice;
        public object SelectedUnlocatedDevice
        {
            get => _unlocatedDevice;
            set => SetProperty(ref _unlocatedDevice, value);
        }

        private readonly CollectionViewSource _unlocatedDevicesViewSrc;

        public ICollectionView LocatedDevices { get; }

        private object _locatedDevice;
        public object SelectedLocatedDevice
        {
            get => _locatedDevice;
            set => SetProperty(ref _locatedDevice, value);
        }

        public ICollectionView UnlocatedDevices { get; }

        /// <summary>
        /// Re-raised from the unlocated view's CollectionChanged and after each delayed consistency
        /// check.
        /// </summary>
        public bool HasUnlocatedDevices => !UnlocatedDevices.IsEmpty;

        public ICommand SortCommand => _sortCommand;

        /// <summary>
        /// Refreshed from the session only when ApplySortOrder runs.
        /// </summary>
        public CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum SortType { get; private set; }

        /// <summary>
        /// Orders both views by the session's current sort order; a custom sort replaces the
        /// rack location and position sort descriptions.
        /// </summary>
        private void ApplySortOrder()
        {
            SortType = CurrentSessionConfiguration.CurrentSortOrder;
            RaisePropertyChanged(nameof(SortType));
            var comparer = new DeviceComparer(SortType);
            foreach (var view in new[] { UnlocatedDevices, LocatedDevices }.OfType<ListCollectionView>())
            {
                view.CustomSort = comparer;
            }
        }

        /// <summary>
        /// Clears the unlocated selection property when the unlocated view still has a current
        /// item, then handles the change like any other.
        /// </summary>
        private void LocatedSelectedDeviceChanged(object sender, EventArgs e)
        {
            if (UnlocatedDevices.CurrentItem != null)
            {
                SelectedUnlocatedDevice = null;
            }
            SelectedDeviceChanged(sender, e);
        }

        private void UnlocatedSelectedDeviceChanged(object sender, EventArgs e)
        {
            if (LocatedDevices.CurrentItem != null)
            {
                SelectedLocatedDevice = null;
            }
            SelectedDeviceChanged(sender, e);
        }

        /// <summary>
        /// Set by DeviceVm_RackLocationReceived while it moves a view's current item to null, so
        /// that transient change publishes nothing.
        /// </summary>
        internal bool SelectionReshapeInProgress { get; set; }

        /// <summary>
        /// A current item in the unlocated view publishes both DeviceSelectedEvent and the
        /// inspector context event. In the located view, only the inspector context event is
        /// published. A null current item publishes nothing.
        /// </summary>
        private void SelectedDeviceChanged(object sender, EventArgs e)
        {
            if (SelectionReshapeInProgress) return;

            if (sender == UnlocatedDevices && UnlocatedDevices.CurrentItem is DeviceViewModelBase sa)
            {
                this.DeviceChanged(sa);
            }
            else if (sender == LocatedDevices && LocatedDevices.CurrentItem is DeviceViewModelBase sb)
            {
                sb.PublishForDevice(_eventAggregator.GetEvent<SetGarsanixInpectorContextEvent>());
            }
        }

        /// <summary>
        /// Also used to republish selection after a discovered-only device connects.
        /// </summary>
        private void DeviceChanged(DeviceViewModelBase vm)
        {
            vm.PublishForDevice(_eventAggregator.GetEvent<DeviceSelectedEvent>());
            vm.PublishForDevice(_eventAggregator.GetEvent<SetGarsanixInpectorContextEvent>());
        }

        /// <summary>
        /// Only the unlocated view is targeted, and nothing moves when vm is already current there.
        /// </summary>
        private void Select(DeviceViewModelBase vm)
        {
            if (UnlocatedDevices.CurrentItem != vm)
            {
                UnlocatedDevices.MoveCurrentTo(vm);
            }
        }

        /// <summary>
        /// Devices without a DevPowerOn entity are skipped. For the others, only the first entity
        /// found gets the value.
        /// </summary>
        private void SetSleepAll(bool sleepState)
        {
            foreach (DeviceViewModelBase deviceVm in this._devices)
            {
                var powerSetting = deviceVm.UncategorizedEntities<DevPowerOn>()?.FirstOrDefault();
                if (powerSetting != null)
                {
                    powerSetting.Value = sleepState;
                }
            }
        }

        private void SetMuteAll(bool muteState)
        {
            foreach (var deviceVm in this._devices)
            {
                var muteSetting = deviceVm.UncategorizedEntities<Muteall>().FirstOrDefault();
                if (muteSetting != null)
                {
                    muteSetting.Value = muteState;
                }
            }
        }

        /// <summary>
        /// Waits seven seconds on a thread-pool task. The continuation then runs on the
        /// synchronization context captured when StartUp was called. It switches to NoDevicesFound
        /// only if no view model has appeared; otherwise View is left unchanged.
        /// </summary>
        private void StartUp()
        {
            _started = true;
            _startCommand.RaiseCanExecuteChanged();
            var task = Task.Factory.StartNew(() => Task.Delay(TimeSpan.FromSeconds(7.0)).Wait());
            task.ContinueWith(r =>
            {
                lock (_devicesLock)
                {
                    if (!_devices.Any())
                    {
                        View = AllDevicesViewModelView.NoDevicesFound;
                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// A device needing a firmware update always gets a fresh view model, which replaces any
        /// existing one.
        /// </summary>
        private void PhysicalSupervisor_FirmwareUpdateReqired(object sender, FirmwareUpdateRequiredEventArgs e)
        {
            this.AddPhysicalVmRequiringFirmwareUpdate(e.Device);
        }

        /// <summary>
        /// Reports each rejection twice: as an error entry published through the aggregator and as
        /// an application log line. Only the physical variant includes the firmware version.
        /// </summary>
        private void PhysicalSupervisor_ConnectionRejected(object sender, ConnectionRejectedEventArgs e)
        {
            _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation()
            {
                Title = e.Title,
                Details = $"Physical Device Info: Model: {e.ModelNo}, Interface:{e.DeviceInterfaceNo}, Firmware:{e.FirmwareVersion}"
            });

            AppLogger.Log("ConnectionRejected", $"Physical | Reason: {e.Title}, Model: {e.ModelNo}, Interface: {e.DeviceInterfaceNo}, Firmware: {e.FirmwareVersion}");
        }

        private void VirtualSupervisor_ConnectionRejected(object sender, ConnectionRejectedEventArgs e)
        {
            _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation()
            {
                Title = e.Title,
                Details = $"Virtual Device Info: Model: {e.ModelNo}, Interface:{e.DeviceInterfaceNo}"
            });

            AppLogger.Log("ConnectionRejected", $"Virtual | Reason: {e.Title}, Model: {e.ModelNo}, Interface: {e.DeviceInterfaceNo}");
        }

        /// <summary>
        /// The removal policy runs before the device leaves the list, so it can still see the
        /// device in the unlocated view when choosing what to select next. Afterwards the view
        /// model is removed, its lifetime context is disposed, and a consistency check is scheduled
        /// 10 ms later.
        /// </summary>
        private void VirtualSupervisor_TerminateDevice(object sender, TerminateDeviceEventArgs e)
        {
            var existing = this.GetMatching<VirtualDeviceViewModel>(e.Device);
            if (existing == null)
            {
                return;
            }

            lock (_devicesLock)
            {
                _deviceReselectionPolicy.Execute(existing, UnlocatedDevices);

                _devices.Remove(existing);
                var vm = _virtualDevices.FirstOrDefault(vm => vm.Value.IsForDevice(e.Device));
                vm.Dispose();
                UpdateDevices(10);
            }

            if (!_devices.Any())
            {
                View = AllDevicesViewModelView.NoDevicesFound;
            }
        }

        /// <summary>
        /// Unlike the virtual path, no reselection policy runs here. Emptiness is read inside the
        /// lock, and black-box observation stops only after the view state has been updated.
        /// </summary>
        private void PhysicalSupervisor_TerminateDevice(object sender, TerminateDeviceEventArgs e)
        {
            var existing = this.GetMatching<PhysicalDeviceViewModel>(e.Device);
            if (existing == null)
            {
                return;
            }

            bool anyDevice = false;
            lock (_devicesLock)
            {
                _devices.Remove(existing);
                var vm = _physicalDevices.FirstOrDefault(vm => vm.Value.IsForDevice(e.Device));
                vm.DisposeOf();
                anyDevice = _devices.Any();
                UpdateDevices(10);
            }

            if (!anyDevice)
            {
                View = AllDevicesViewModelView.NoDevicesFound;
            }
            existing.StopObservingBlackBox();
        }

        /// <summary>
        /// Fallback and regular discoveries follow the same path.
        /// </summary>
        private void PhysicalSupervisor_NewFallbackDeviceFound(object sender, NewFallbackDeviceFoundEventArgs e)
        {
            this.AddPhysicalVm(e.Device);
        }

        private void PhysicalSupervisor_NewDeviceFound(object sender, NewDeviceFoundEventArgs e)
        {
            this.AddPhysicalVm(e.Device);
        }

        private void VirtualSupervisor_NewFallbackDeviceFound(object sender, NewFallbackDeviceFoundEventArgs e)
        {
            this.AddVirtualVm(e.Device);
        }

        /// <summary>
        /// All work runs through SafeGuiInvoker, and a device that already has a virtual view model
        /// is ignored. The new view model is configured and added under the lock, and the selection
        /// policy is applied. Log support is then checked in a second dispatched call, after which
        /// the policy is applied once more.
        /// </summary>
        private void AddVirtualVm(IDevice device)
        {
            SafeGuiInvoker.InvokeAsync(() =>
            {
                var existing = this.GetMatching<VirtualDeviceViewModel>(device);
                if (existing != null)
                {
                    return;
                }

                var deviceLtc = _virtualDeviceViewModelFactory.CreateExport();
                deviceLtc.Value.Device = device;
                lock (_devicesLock)
                {
                    _virtualDeviceBindingConfiguration.Configure(deviceLtc.Value);
                    _virtualDevices.Add(deviceLtc);
                    _devices.Add(deviceLtc.Value);
                }

                _currentVirtualSelectionPolicy.Apply(deviceLtc.Value, UnlocatedDevices);

                // While View is Starting, adding a device leaves it Starting.
                if (View != AllDevicesViewModelView.Starting)
                {
                    View = AllDevicesViewModelView.DevicesFound;
                }
                SafeGuiInvoker.InvokeAsync(() =>
                {
                    using (var deviceLogs = _deviceLogsQueryProvider.CreateExport())
                    {
                        deviceLtc.Value.LogsSupported = deviceLogs.Value.SupportsLog(device.Layout);
                        _currentVirtualSelectionPolicy.Apply(deviceLtc.Value, UnlocatedDevices);
                    }
                });
            });
        }

        /// <summary>
        /// In this class, canSelect is false only for the discovered-only seeds from the
        /// constructor. If a selectable view model already exists, it is kept. When it was
        /// discovered-only, black-box observation starts, and if it is the sole current selection
        /// the selection events are published again. In every other case a new view model is
        /// created, replacing any existing one.
        /// </summary>
        private void AddPhysicalVm(IDevice device, bool canSelect = true)
        {
            SafeGuiInvoker.InvokeAsync(() =>
            {
                var existing = GetMatchingAndUpdate(device, canSelect, out var wasDiscoveredOnly);
                if (existing is { CanSelect: true })
                {
                    if (wasDiscoveredOnly)
                    {
                        ObserveConnectedDevice(existing, device);
                        if (IsSoleCurrentSelection(existing))
                        {
                            DeviceChanged(existing);
                        }
                    }
                    return;
                }

                var deviceLtc = CreateAndAddPhysicalVm(device, existing, canSelect);
                var physVm = deviceLtc.Value;
                if (View != AllDevicesViewModelView.Starting)
                {
                    View = AllDevicesViewModelView.DevicesFound;
                }
                ObserveConnectedDevice(physVm, device);
            });
            // Recorded on every call, including discovered-only seeds. It sits outside the
            // dispatched delegate, so it does not depend on what that delegate finds.
            DeviceConnection.RecordConnection(CountlyConnectionEvent.DeviceConnected, device);

        }
        /// <summary>
        /// The existing view model is updated in place only when canSelect is true; a
        /// discovered-only call leaves it untouched. wasDiscoveredOnly is captured before Device is
        /// replaced. For example, a seed starts with CanSelect false, and the later supervisor
        /// report for the same handle flips it to true and keeps the instance.
        /// </summary>
        private PhysicalDeviceViewModel GetMatchingAndUpdate(IDevice device, bool canSelect, out bool wasDiscoveredOnly)
        {
            var existing = GetMatching<PhysicalDeviceViewModel>(device);
            wasDiscoveredOnly = existing != null && existing.IsDiscoveredOnly;

            if (existing != null && canSelect)
            {
                existing.Device = device;
                existing.CanSelect = canSelect;
            }

            return existing;
        }
        /// <summary>
        /// Black-box observation starts at once. Log support is filled in by a later dispatched
        /// call, passed 1000, and only when the device has a layout.
        /// </summary>
        private void ObserveConnectedDevice(DeviceViewModelBase deviceVm, IDevice device)
        {
            if (device.Layout != null)
            {
                SafeGuiInvoker.InvokeAsync(() =>
                {
                    using (var deviceLogs = _deviceLogsQueryProvider.CreateExport())
                    {
                        deviceVm.LogsSupported = deviceLogs.Value.SupportsLog(device.Layout);
                    }
                }, 1000);
            }

            deviceVm.StartObservingBlackBox();
        }

        /// <summary>
        /// The unlocated view is checked first. Returns null when vm is current in neither view.
        /// </summary>
        private ICollectionView CurrentListOf(DeviceViewModelBase vm)
        {
            return UnlocatedDevices.CurrentItem == vm ? UnlocatedDevices
                : LocatedDevices.CurrentItem == vm ? LocatedDevices
                : (ICollectionView)null;
        }

        private bool IsSoleCurrentSelection(DeviceViewModelBase vm)
        {
            return CurrentListOf(vm) is not null && GetSelectedDevices().Count <= 1;
        }
        /// <summary>
        /// OldItems is null on a Reset such as the one from Clear. For that reason, Dispose unhooks
        /// each device itself before clearing.
        /// </summary>
        private void Devices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            e.OldItems?.OfType<DeviceViewModelBase>()
                .ToList()
                .ForEach(vm => vm.RackLocationReceived -= this.DeviceVm_RackLocationReceived);
            e.NewItems?.OfType<DeviceViewModelBase>()
                .ToList()
                .ForEach(vm => vm.RackLocationReceived += this.DeviceVm_RackLocationReceived);
        }

        /// <summary>
        /// A device's location arriving can move it between the two views. This handler acts only
        /// when the device is some view's current item and at most one device is selected. If the
        /// device changes views, the old view's current item is cleared while publishing is
        /// suppressed. The device is then made current in its target view, queued at Render
        /// priority.
        /// </summary>
        private void DeviceVm_RackLocationReceived(Object sender, EventArgs e)
        {
            if (sender is not DeviceViewModelBase vm)
            {
                return;
            }

            var source = CurrentListOf(vm);
            if (source is null || GetSelectedDevices().Count > 1)
            {
                return;
            }

            var target = RackLocationIsDefault(vm) ? UnlocatedDevices : LocatedDevices;

            if (source != target)
            {
                SelectionReshapeInProgress = true;
                try
                {
                    source.MoveCurrentTo(null);
                }
                finally
                {
                    SelectionReshapeInProgress = false;
                }
            }

            SafeGuiInvoker.InvokeAsync(() => MakeCurrent(target, vm), true, DispatcherPriority.Render);
        }

        /// <summary>
        /// Returns true when vm is already current or was moved to. Returns false when the view
        /// does not contain vm yet.
        /// </summary>
        private static bool MakeCurrent(ICollectionView view, DeviceViewModelBase vm)
        {
            return view.CurrentItem == vm || view.Contains(vm) && view.MoveCurrentTo(vm);
        }

        /// <summary>
        /// Keeps an existing view model's set location when the replacement reports a default one;
        /// for example, an existing device at "03" and a blank new one gives the new one "03".
        /// Under the lock, the old view model leaves the list, stops black-box observation, and has
        /// its lifetime context removed and disposed before the new one is added. A consistency
        /// check follows 100 ms later.
        /// </summary>
        private ExportLifetimeContext<PhysicalDeviceViewModel> CreateAndAddPhysicalVm(IDevice device, PhysicalDeviceViewModel existing, bool canSelect)
        {
            // Factory creates an entirely new instance.
            // The new instance is either added or is used to replace an existing device.
            var newDeviceLtc = _physicalDeviceViewModelFactory.CreateExport();
            var newDevice = newDeviceLtc.Value;
            newDevice.Device = device;
            newDevice.CanSelect = canSelect;
            if (existing != null && RackLocationIsSet(existing) && RackLocationIsDefault(newDevice))
            {
                newDevice.RackLocation = existing.RackLocation;
            }
            lock (_devicesLock)
            {
                if (existing != null)
                {
                    _devices.Remove(existing);
                    existing.StopObservingBlackBox();

                    var existingPvm = _physicalDevices.FirstOrDefault(ltc => ltc.Value == existing);
                    _physicalDevices.Remove(existingPvm);
                    existingPvm.DisposeOf();
                }

                _devices.Add(newDeviceLtc.Value);
                _physicalDevices.Add(newDeviceLtc);
                UpdateDevices(100);
            }
            return newDeviceLtc;
        }

        // With overlapping device add/remove event processing, list selection can
        // be unpredictable.  This is a general approach that fixes the problem
        // with typical demultiplexed (sequential) device add/remove processing. 
        private void UpdateDevices(int delayMilliseconds)
        {
            // The delay ends on a thread-pool continuation. The comparison itself is dispatched to
            // the UI by UpdateDevicesWithCheck.
            Task.Delay(delayMilliseconds).ContinueWith(_ => UpdateDevicesWithCheck());
        }

        /// <summary>
        /// Compares the device handles in the list with those the two views display, and refreshes
        /// both views only on a mismatch. HasUnlocatedDevices is re-raised either way.
        /// </summary>
        private void UpdateDevicesWithCheck()
        {
            SafeGuiInvoker.InvokeAsyncUnsafe(() =>
            {
                var displayed = UnlocatedDevices.OfType<DeviceViewModelBase>().Concat(LocatedDevices.OfType<DeviceViewModelBase>()).ToList();
                if (!DeviceViewModelBase.ContainsSameDeviceHandles(_devices, displayed))
                {
                    RefreshLists();
                }

                RaisePropertyChanged(nameof(HasUnlocatedDevices));
            });
        }

        private void RefreshLists()
        {
            UnlocatedDevices.Refresh();
            LocatedDevices.Refresh();
        }

        /// <summary>
        /// Replaces the view model even when one exists, and keeps selection across the swap. If
        /// the old one was the sole current selection, its view's current item is cleared first,
        /// and the new view model is made current in whichever view its location puts it. View goes
        /// straight to DevicesFound, even while Starting. The outer lock is reentrant with the one
        /// taken inside CreateAndAddPhysicalVm.
        /// </summary>
        private void AddPhysicalVmRequiringFirmwareUpdate(IDevice device)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                var existing = this.GetMatching<PhysicalDeviceViewModel>(device);

                bool wasSelected = existing != null && IsSoleCurrentSelection(existing);

                if (wasSelected)
                {
                    CurrentListOf(existing).MoveCurrentTo(null);
                }

                ExportLifetimeContext<PhysicalDeviceViewModel> deviceLtc;
                lock (_devicesLock)
                {
                    deviceLtc = CreateAndAddPhysicalVm(device, existing, canSelect: true);
                    View = AllDevicesViewModelView.DevicesFound;
                }

                if (wasSelected)
                {
                    var vm = deviceLtc.Value;

                    // Select in the same queue iteration, so groups that are materializing
                    // on this dispatcher tick already reflect the new selection.
                    MakeCurrent(RackLocationIsDefault(vm) ? UnlocatedDevices : LocatedDevices, vm);
                }
            }, true);
            DeviceConnection.RecordConnection(CountlyConnectionEvent.DeviceConnected, device);
        }

        private void VirtualSupervisor_NewDeviceFound(object sender, NewDeviceFoundEventArgs e)
        {
            this.AddVirtualVm(e.Device);
        }

        #region IDisposable implementation
        /// <summary>
        /// Cleans up at most once. Devices_CollectionChanged and each device's RackLocationReceived
        /// handler are removed before Clear. Every remaining lifetime context is then disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _virtualDeviceBindingConfiguration.Dispose();
                    _groupies.Dispose();
                    _contribution.Dispose();
                    UnlocatedDevices.CurrentChanged -= this.UnlocatedSelectedDeviceChanged;
                    LocatedDevices.CurrentChanged -= this.LocatedSelectedDeviceChanged;
                    var virtualSupervisor = _attachedDevicesSupervisors.Virtual;
                    virtualSupervisor.NewDeviceFound -= this.VirtualSupervisor_NewDeviceFound;
                    virtualSupervisor.NewFallbackDeviceFound -= this.VirtualSupervisor_NewFallbackDeviceFound;
                    virtualSupervisor.TerminateDevice -= this.VirtualSupervisor_TerminateDevice;
                    virtualSupervisor.ConnectionRejected -= this.VirtualSupervisor_ConnectionRejected;

                    var physicalSupervisor = _attachedDevicesSupervisors.Physical;
                    physicalSupervisor.NewDeviceFound -= this.PhysicalSupervisor_NewDeviceFound;
                    physicalSupervisor.NewFallbackDeviceFound -= this.PhysicalSupervisor_NewFallbackDeviceFound;
                    physicalSupervisor.TerminateDevice -= this.PhysicalSupervisor_TerminateDevice;
                    physicalSupervisor.ConnectionRejected -= this.PhysicalSupervisor_ConnectionRejected;

                    _devices.CollectionChanged -= this.Devices_CollectionChanged;
                    _devices.ToList().ForEach(i =>
                    {
                        i.RackLocationReceived -= this.DeviceVm_RackLocationReceived;
                        i.StopObservingBlackBox();
                    });
                    _devices.Clear();

                    _virtualDevices.ForEach(i => i.DisposeOf());
                    _virtualDevices.Clear();

                    _physicalDevices.ForEach(i => i.DisposeOf());
                    _physicalDevices.Clear();
                }
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Public entry point of the dispose pattern; calls after the first do nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable implementation

        /// <summary>
        /// Only DeviceDragData payloads get a Move effect; anything else keeps the default effect.
        /// </summary>
        public void DragEnter(IDropInfo dropInfo)
        {
            if (dropInfo.Data is DeviceDragData)
            {
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Chooses feedback by what is under the cursor. A device card shows an insert bar. A group
        /// header or the unsorted placeholder shows a highlight. The ListBox background pre-assigns
        /// the next free rack location. Any other target refuses the drop.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is not DeviceDragData ddd)
                return;

            var draggedDevice = ddd.Device;

            if (dropInfo.TargetItem is DeviceViewModelBase targetDvm)
            {
                // 1. Reset if visual columns shifted
                ddd.RestoreOriginalLocation();

                // 2. Valid hit—show the insert highlight bar
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
            // Targeting any CollectionViewGroup header container (StackPanel wrapping);
            else if (dropInfo.VisualTarget is StackPanel sp && sp.DataContext is CollectionViewGroup)
            {
                // We must reset here too! Otherwise, all device cards inside this rack zone 
                // will reflect the active insertion list drawing mode.
                ddd.RestoreOriginalLocation();

                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Move;
            }
            // Only highlight and pre-assign rack location when hovering over the outer
            // ListBox background, not individual device cards — because the pre-assigned
            // location would instantly change the item's group, moving it away from the
            // cursor and creating a jitter feedback loop.
            else if (dropInfo.VisualTarget is ListBox)
            {
                // Assigned only when a location is available and differs from the current one.
                // With rack 99 already in use, nothing is assigned, yet the pending flag is still
                // set.
                var nextLocation = GetNextAvailableRackLocation(draggedDevice);
                if (nextLocation != null && draggedDevice.RackLocation != nextLocation)
                    draggedDevice.RackLocation = nextLocation;
                draggedDevice.IsPendingNewRack = true;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Move;
            }
            else if (dropInfo.VisualTarget is FrameworkElement fe && fe.TemplatedParent is ContentPresenter cp)
            {
                // Reset when hovering over the 'Unsorted' empty placeholder
                ddd.RestoreOriginalLocation();

                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Move;
            }
            else
            {
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Returns the highest two-digit rack number among the other devices, plus one, in
        /// two-digit form. For example, racks 01 and 03 in use give "04", and no racks in use gives
        /// "01". Unparsable locations count as 0. Returns null once 99 is reached.
        /// </summary>
        private string GetNextAvailableRackLocation(DeviceViewModelBase excludeDevice)
        {
            int maxRackNum = _devices
                .Where(d => d != excludeDevice)
                .Select(d => RackFormatter.NormalizeToTwoDigits(d.RackLocation))
                .Where(loc => !string.IsNullOrWhiteSpace(loc) && loc != "00")
                .Select(loc => int.TryParse(loc, out int num) ? num : 0)
                .DefaultIfEmpty(0)
                .Max();

            if (maxRackNum >= 99) return null;

            return (maxRackNum + 1).ToString("D2");
        }

        /// <summary>
        /// Undoes any location pre-assigned during DragOver.
        /// </summary>
        public void DragLeave(IDropInfo dropInfo)
        {
            if (dropInfo.Data is DeviceDragData ddd)
            {
                ddd.RestoreOriginalLocation();
            }
        }

        /// <summary>
        /// A drop on a card inserts at that card's position. On the ListBox background, the drop
        /// keeps the location pre-assigned in DragOver and clears the pending flag. On a group
        /// header, it moves the device to position 1 of that rack.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Data is not DeviceDragData ddd)
                return;

            var deviceVm = ddd.Device;

            if (dropInfo.TargetItem is DeviceViewModelBase targetDevice)
            {
                ddd.RestoreOriginalLocation();

                // The drop is ignored when the target card's position is not a number.
                if (!int.TryParse(targetDevice.RackPosition, out int targetIndex))
                    return;

                // Drop above → insert before target
                // Drop below → insert after target
                int insertIndex = IsDropInLowerHalf(dropInfo)
                    ? Math.Min(99, targetIndex + 1)
                    : Math.Max(1, targetIndex);

                DropAtPosition(deviceVm, targetDevice.RackLocation, insertIndex);
            }
            else if (dropInfo.VisualTarget is ListBox)
            {
                deviceVm.IsPendingNewRack = false;
            }

            // Drop is targeting any CollectionViewGroup header container (StackPanel wrapping)  
            else if (dropInfo.VisualTarget is StackPanel stackPanel &&
                     stackPanel.DataContext is CollectionViewGroup targetGroup)
            {
                ddd.RestoreOriginalLocation();
                DropForItems(deviceVm, targetGroup.Items.OfType<DeviceViewModelBase>());
            }
        }

        /// <summary>
        /// Takes the rack location of the group's first member. Devices at that location outside
        /// the group, plus the group's size, must not exceed 99; for example, 3 others plus 97
        /// members makes 100, so nothing happens. An empty group does nothing.
        /// </summary>
        private void DropForItems(DeviceViewModelBase deviceVm, IEnumerable<DeviceViewModelBase> devices)
        {
            var devicesCopy = devices.ToList();

            var firstDevice = devicesCopy.FirstOrDefault();
            if (firstDevice == null) return;

            // Verify this rack has room (99-slot limit, excluding group members)
            var targetRackLocation = firstDevice.RackLocation;
            int occupiedInRack = _devices.Count(d => d.RackLocation == targetRackLocation && !devicesCopy.Contains(d));
            if (occupiedInRack + devicesCopy.Count > 99) return; // Capacity of rack blocks the insertion

            DropAtPosition(deviceVm, targetRackLocation, 1);
        }

        /// <summary>
        /// Clamps the position to 1..99 before the call. Whatever happens to devices already at
        /// that position is left to TrySetRackLocationAndPosition.
        /// </summary>
        private void DropAtPosition(DeviceViewModelBase deviceVm, string targetRackLocation, int dropPosition)
        {
            // Clamp position to valid range
            if (dropPosition < 1) dropPosition = 1;
            if (dropPosition > 99) dropPosition = 99;

            deviceVm.TrySetRackLocationAndPosition(targetRackLocation, dropPosition);
        }

        /// <summary>
        /// Example: an item whose top is 40 units below the ListBox top and that is 60 tall, with a
        /// drop at Y 75, gives 35. That is more than half of 60, so the drop counts as the lower
        /// half. A missing item or visual target counts as the upper half.
        /// </summary>
        private static bool IsDropInLowerHalf(IDropInfo dropInfo)
        {
            if (dropInfo.VisualTargetItem is not FrameworkElement targetFe)
            {
                return false;
            }

            var visualTarget = dropInfo.VisualTarget; // This is the list box holding the items.
            if (visualTarget == null)
            {
                return false;
            }

            // Rather than using `dropInfo.DropPosition.Y + i.ActualHeight/2`, 
            // we create a whole new point suited for the largest item and calculate from the top:
            var p = targetFe.TransformToVisual(visualTarget).Transform(new Point(0, 0));
            var point = dropInfo.DropPosition.Y - p.Y;

            return point > targetFe.ActualHeight / 2;
        }

        /// <summary>
        /// Builds a fresh list on each call from the IsSelected flags, not from the views' current
        /// items, so it can report several devices.
        /// </summary>
        internal List<DeviceViewModelBase> GetSelectedDevices()
        {
            return _devices.Where(dvm => dvm.IsSelected).ToList();
        }

        /// <summary>
        /// Selection policy that does nothing. AttachToSupervisor installs it while handing over
        /// the supervisor's existing virtual devices.
        /// </summary>
        private sealed class NoSelectionPolicy : IDeviceAddedSelectionPolicy
        {
            public void Apply(DeviceViewModelBase newDevice, ICollectionView view)
            {
            }
        }
    }


}
