/*
 * Drives a three-pane explorer that sorts network adapters and discovered devices into online,
 * available and ignored lists. Network-interface and network-session events rebuild the adapter
 * lists through UpdateTo and then call UpdateAmpLists. UpdateAmpLists classifies each discovered
 * device by the green, amber and red handle lists and hands it to the network view model it is
 * placed on. Connect, Disconnect, Ignore and drag-and-drop edit those handle lists and the network
 * red list, and the session-changed handlers rebuild the lists. The _devices collection of
 * attached physical devices is read and written from background tasks, and each access to it takes
 * its own lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.NetworkConfig.Explorer.Module.Comparers;
using Daltetia.NetworkConfig.Explorer.Module.Model;
using Daltetia.Session;

namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
    /// <summary>
    /// Exported as a shared MEF part, so every importer gets the same instance and its event
    /// subscriptions are made once.
    /// </summary>
    [Export(typeof(ExplorerViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ExplorerViewModel : BindableBase, IDisposable, IDropTarget
    {
        readonly NetworkInterfacesProvider _networkInterfaces;
        readonly ExportFactory<IDeviceLogsQueryProvider> _deviceLogsQueryProvider;
        readonly IDeviceConnectionSessionInfo _connectionSessionInfo;
        readonly Lazy<IDeviceConnectionWatcher> _connectionWatcher;
        readonly INetworkConnectionSessionInfoProvider _networkSessionInfoProvider;
        readonly AttachedDeviceSupervisors _attachedDevicesSupervisors;
        readonly AvailableDeviceSupervisor _availableDevicesSupervisor;
        readonly IEventAggregator _eventAggregator;
        readonly ObservableCollection<IDevice> _devices = new ObservableCollection<IDevice>();
        /// <summary>
        /// Two fixed commands, one never executable and one always executable. They are handed to
        /// network and device row view models, and the argument positions they take differ between
        /// green, amber and red rows.
        /// </summary>
        readonly ICommand _cantExecuteCommand = new DelegateCommand(() => { }, () => false);
        readonly ICommand _canExecuteCommand = new DelegateCommand(() => { }, () => true);
        /// <summary>
        /// These comparers define value identity for UpdateTo, so a rebuilt network that compares
        /// equal keeps the existing instance in the collection.
        /// </summary>
        static readonly ConnectableNetworkVMComparer _connectableNetworkVMComparer = new ConnectableNetworkVMComparer();
        static readonly ConnectableNetworkWithDevicesVMComparer _connectableNetworkWithDevicesVMComparer = new ConnectableNetworkWithDevicesVMComparer();
        /// <summary>
        /// Non-red-listed adapter networks, each holding the green devices placed on it.
        /// _availableNetworks holds view models for the same networks but fills them with amber
        /// devices.
        /// </summary>
        private readonly ObservableCollection<ConnectableNetworkWithDevicesViewModel> _onlineNetworks = new ObservableCollection<ConnectableNetworkWithDevicesViewModel>();
        private readonly CollectionViewSource _onlineNetworksViewSrc;
        private readonly ObservableCollection<ConnectableNetworkWithDevicesViewModel> _availableNetworks = new ObservableCollection<ConnectableNetworkWithDevicesViewModel>();
        private readonly CollectionViewSource _availableNetworksViewSrc;
        /// <summary>
        /// Red-listed adapter networks. _ignoredDevices holds red devices; both feed
        /// IgnoredNetworksHeader.
        /// </summary>
        private readonly ObservableCollection<ConnectableNetworkViewModel> _ignoredNetworks = new ObservableCollection<ConnectableNetworkViewModel>();
        private readonly CollectionViewSource _ignoredNetworksViewSrc;
        private readonly ObservableCollection<DiscoveredDeviceViewModel> _ignoredDevices = new ObservableCollection<DiscoveredDeviceViewModel>();
        private readonly CollectionViewSource _ignoredDevicesViewSrc;
        private readonly ICommand _connectCommand;
        private readonly ICommand _disconnectCommand;
        private readonly ICommand _ignoreCommand;
        /// <summary>
        /// Most recent UpdateAmpListsTask run, assigned under lock(this) in UpdateAmpLists and
        /// awaited there for error logging.
        /// </summary>
        private Task _updateTask;
        /// <summary>
        /// Counts found and lost events per device handle; UpdateAmpListsTask asks it whether a
        /// handle is unstable when computing network issues.
        /// </summary>
        private readonly DeviceStabilityTracker _stability = new DeviceStabilityTracker();
        /// <summary>
        /// One unknown-adapter row per list, created once and appended on every rebuild so UpdateTo
        /// never removes it. It collects devices placed on NetworkPlacement.UnknownAdapter.
        /// </summary>
        private readonly ConnectableNetworkWithDevicesViewModel _onlineUnknownAdapter;
        private readonly ConnectableNetworkWithDevicesViewModel _availableUnknownAdapter;

        /// <summary>
        /// Cancelled in Dispose; its token is passed to the per-network UpdateDeviceList tasks
        /// started in UpdateAmpListsTask.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        public ICollectionView OnlineNetworks { get; }
        public ICollectionView AvailableNetworks { get; }
        public ICollectionView IgnoredNetworks { get; }
        public ICollectionView IgnoredDevices { get; }

        /// <summary>
        /// These filter objects are shared by reference with the network view models, and their
        /// Text change events refresh the matching views (see the constructor).
        /// </summary>
        private CollectionFilter _onlineFilterText = new CollectionFilter();
        private CollectionFilter _availableFilterText = new CollectionFilter();
        private CollectionFilter _ignoredFilterText = new CollectionFilter();

        public ICommand Connect => _connectCommand;
        public ICommand Disconnect => _disconnectCommand;
        public ICommand Ignore => _ignoreCommand;

        /// <summary>
        /// Writing Text on the shared filter raises its PropertyChanged, which the constructor
        /// handler turns into OnlineNetworks.Refresh(); the equality check avoids needless
        /// refreshes.
        /// </summary>
        public string OnlineFilterText
        {
            get => _onlineFilterText.Text;
            set
            {
                if (value != _onlineFilterText.Text)
                {
                    _onlineFilterText.Text = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string AvailableFilterText
        {
            get => _availableFilterText.Text;
            set
            {
                if (value != _availableFilterText.Text)
                {
                    _availableFilterText.Text = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// A change here refreshes both IgnoredNetworks and IgnoredDevices, since one text box
        /// filters both.
        /// </summary>
        public string IgnoredFilterText
        {
            get => _ignoredFilterText.Text;
            set
            {
                if (value != _ignoredFilterText.Text)
                {
                    _ignoredFilterText.Text = value;
                    RaisePropertyChanged();
                }
            }
        }
        private ICommand _selectAllOnline;
        private bool _allOnlineSelected;

        public ICommand SelectAllOnlineCommand => _selectAllOnline;

        /// <summary>
        /// Set by the select-all checkbox binding and recomputed by UpdateAllOnlineSelected;
        /// SelectAllOnlineCommand reads the current value and applies it to every network.
        /// </summary>
        public bool AllOnlineSelected
        {
            get => _allOnlineSelected;
            set => SetProperty(ref _allOnlineSelected, value);
        }

        private ICommand _selectAllAvailable;
        private bool _allAvailableSelected;

        public ICommand SelectAllAvailableCommand => _selectAllAvailable;

        public bool AllAvailableSelected
        {
            get => _allAvailableSelected;
            set => SetProperty(ref _allAvailableSelected, value);
        }

        private ICommand _selectAllIgnored;
        private bool _allIgnoredSelected;

        public ICommand SelectAllIgnoredCommand => _selectAllIgnored;

        public bool AllIgnoredSelected
        {
            get => _allIgnoredSelected;
            set => SetProperty(ref _allIgnoredSelected, value);
        }

        /// <summary>
        /// Sums device counts over all online networks, e.g. two networks with 2 and 3 devices give
        /// "ONLINE 5". It is re-raised when the network collection or any network's Devices
        /// collection changes.
        /// </summary>
        public string OnlineNetworksHeader => $"ONLINE {_onlineNetworks.Select(a => a.DeviceCount).Sum()}";

        public string AvailableNetworksHeader => $"AVAILABLE {_availableNetworks.Select(a => a.DeviceCount).Sum()}";

        /// <summary>
        /// Counts rows, not devices inside networks, e.g. 1 red device and 2 red-listed networks
        /// give "IGNORED 3".
        /// </summary>
        public string IgnoredNetworksHeader => $"IGNORED {_ignoredDevices.Count + _ignoredNetworks.Count}";

        [ImportingConstructor]
        public ExplorerViewModel(IEventAggregator eventAggregator, AttachedDeviceSupervisors attachedSupervisors,
                                 AvailableDeviceSupervisor availableSupervisors,
                                 ExportFactory<IDeviceLogsQueryProvider> deviceLogsQueryProvider,
                                 INetworkConnectionSessionInfoProvider networkSessionInfoProvider,
                                 NetworkInterfacesProvider networkInterfaces,
                                 IDeviceConnectionSessionInfoProvider connectionSessionInfoProvider,
                                 Lazy<IDeviceConnectionWatcher> connectionWatcher)
        {
            _connectionWatcher = connectionWatcher;
            _connectCommand = new DelegateCommand(ConnectHandler);
            _disconnectCommand = new DelegateCommand(DisconnectHandler);
            _ignoreCommand = new DelegateCommand(IgnoreHandler);
            _eventAggregator = eventAggregator;
            _deviceLogsQueryProvider = deviceLogsQueryProvider;
            _attachedDevicesSupervisors = attachedSupervisors;
            _availableDevicesSupervisor = availableSupervisors;
            // The device session info is fetched once and kept; later handle-list edits and
            // snapshots go through this same object.
            _connectionSessionInfo = connectionSessionInfoProvider.Fetch();
            _availableDevicesSupervisor.DeviceFound += DeviceFound;
            _availableDevicesSupervisor.DeviceLost += DeviceLost;

            _networkSessionInfoProvider = networkSessionInfoProvider;
            _networkInterfaces = networkInterfaces;
            // The bool argument differs between the online (false) and available (true)
            // unknown-adapter rows, matching the network rows built in
            // NetworkInterfaces_CollectionChanged.
            _onlineUnknownAdapter = new ConnectableNetworkWithDevicesViewModel(
                ConnectableNetworkViewModel.UnknownAdapter(_cantExecuteCommand, _canExecuteCommand),
                _onlineFilterText,
                UpdateAllOnlineSelected,
                _eventAggregator,
                false,
                _networkInterfaces.Snapshot);

            _availableUnknownAdapter = new ConnectableNetworkWithDevicesViewModel(
                ConnectableNetworkViewModel.UnknownAdapter(_cantExecuteCommand, _canExecuteCommand),
                _availableFilterText,
                UpdateAllAvailableSelected,
                _eventAggregator,
                true,
                _networkInterfaces.Snapshot);    
            ((System.Collections.Specialized.INotifyCollectionChanged)_networkInterfaces.NetworkInterfaces).CollectionChanged += NetworkInterfaces_CollectionChanged;
            // Both session-changed events lead to a rebuild: network changes redo the adapter
            // lists, and device-session changes redo the device placement.
            _networkSessionInfoProvider.SessionChanged += NetworkSessionInfoChanged;
            connectionSessionInfoProvider.SessionChanged += SessionInfo_SessionChanged;
            _devices.CollectionChanged += Devices_CollectionChanged;
            // Fills the three network lists before the views and header handlers below are set up;
            // the handler does not read its event args, so null is accepted.
            NetworkInterfaces_CollectionChanged(this, null);
            _attachedDevicesSupervisors.AvailabilityChanged += Supervisors_AvailabilityChanged;
            // If the virtual supervisor already exists, the physical supervisor is attached at
            // once and the availability event is dropped. Otherwise attaching waits for
            // Supervisors_AvailabilityChanged.
            if (_attachedDevicesSupervisors.Virtual != null)
            {
                _attachedDevicesSupervisors.AvailabilityChanged -= Supervisors_AvailabilityChanged;
                AttachToSupervisor();
            }
            // Header notifications are wired only after the initial fill, so the first headers
            // come from the bindings reading the properties.
            _onlineNetworks.CollectionChanged += _onlineNetworks_CollectionChanged;
            _availableNetworks.CollectionChanged += _availableNetworks_CollectionChanged;
            _ignoredDevices.CollectionChanged += _ignoredDevices_CollectionChanged;
            _ignoredNetworks.CollectionChanged += _ignoredDevices_CollectionChanged;
            // Each ObservableCollection gets its own CollectionViewSource so filtering and sorting
            // happen in the view without changing the underlying collection.
            _onlineNetworksViewSrc = new CollectionViewSource { Source = _onlineNetworks };
            OnlineNetworks = _onlineNetworksViewSrc.View;
            OnlineNetworks.Filter = FilterOnlineDevices;
            // Network rows are ordered by their AddressLong property; the ignored views keep
            // insertion order.
            OnlineNetworks.SortDescriptions.Add(new SortDescription("AddressLong", ListSortDirection.Ascending));
            _availableNetworksViewSrc = new CollectionViewSource { Source = _availableNetworks };
            AvailableNetworks = _availableNetworksViewSrc.View;
            AvailableNetworks.Filter = FilterAvailableDevices;
            AvailableNetworks.SortDescriptions.Add(new SortDescription("AddressLong", ListSortDirection.Ascending));
            _ignoredNetworksViewSrc = new CollectionViewSource { Source = _ignoredNetworks };
            IgnoredNetworks = _ignoredNetworksViewSrc.View;
            IgnoredNetworks.Filter = FilterIgnoredNetworks;
            _ignoredDevicesViewSrc = new CollectionViewSource { Source = _ignoredDevices };
            IgnoredDevices = _ignoredDevicesViewSrc.View;
            IgnoredDevices.Filter = FilterIgnoredDevices;
            _selectAllOnline = new DelegateCommand(SelectAllOnline);
            _selectAllAvailable = new DelegateCommand(SelectAllAvailable);
            _selectAllIgnored = new DelegateCommand(SelectAllIgnored);
            // The view filters read the shared filter text, so any text change must call Refresh
            // for rows to be re-evaluated.
            _onlineFilterText.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(CollectionFilter.Text)) OnlineNetworks.Refresh();
            };
            _availableFilterText.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(CollectionFilter.Text)) AvailableNetworks.Refresh();
            };
            _ignoredFilterText.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(CollectionFilter.Text))
                {
                    IgnoredNetworks.Refresh();
                    IgnoredDevices.Refresh();
                }
            };
        }

        private void SelectAllOnline()
        {
            SetAllSelection(_onlineNetworks, _allOnlineSelected);
        }

        private void SelectAllAvailable()
        {
            SetAllSelection(_availableNetworks, _allAvailableSelected);
        }

        /// <summary>
        /// Delegates to each network, which applies the selection to its own devices.
        /// </summary>
        private static void SetAllSelection(IEnumerable<ConnectableNetworkWithDevicesViewModel> vms, bool selected)
        {
            foreach (var vm in vms)
            {
                vm.SetDeviceSelection(selected);
            }
        }

        /// <summary>
        /// Ignored networks and devices are plain rows, so selection is set directly on each one.
        /// </summary>
        private void SelectAllIgnored()
        {
            foreach (var n in _ignoredNetworks)
            {
                n.IsSelected = _allIgnoredSelected;
            }
            foreach (var d in _ignoredDevices)
            {
                d.IsSelected = _allIgnoredSelected;
            }
        }

        /// <summary>
        /// The filter text is lowercased once here, and FilterDevice lowercases the row fields,
        /// making the match case-insensitive. A null Text becomes an empty string.
        /// </summary>
        private bool FilterOnlineDevices(object obj)
        {
            var filterText = _onlineFilterText?.Text?.ToLower() ?? string.Empty;
            return FilterDeviceOrNetwork(obj, filterText);
        }

        /// <summary>
        /// Rows of any other type always pass the filter.
        /// </summary>
        private static bool FilterDeviceOrNetwork(object obj, string filterText)
        {
            if (obj is ConnectableNetworkWithDevicesViewModel n) return FilterNetwork(filterText, n);
            if (obj is DiscoveredDeviceViewModel d) return FilterDevice(filterText, d);
            return true;
        }

        private static bool FilterNetwork(string filterText, ConnectableNetworkWithDevicesViewModel network)
        {
            return true;
        }

        /// <summary>
        /// Matches a substring of the name, OEM model or local IP, e.g. "192.168" keeps every
        /// device on that subnet. An empty filter matches every device because Contains("") is
        /// true.
        /// </summary>
        private static bool FilterDevice(string filterText, DiscoveredDeviceViewModel device)
        {
            return device.DeviceName.ToLower().Contains(filterText) ||
                   device.DeviceInfo.OemModelName.ToLower().Contains(filterText) ||
                   device.DeviceInfo.LocalIpAddress.ToString().ToLower().Contains(filterText);
        }

        private bool FilterAvailableDevices(object obj)
        {
            var filterText = _availableFilterText.Text?.ToLower() ?? string.Empty;
            return FilterDeviceOrNetwork(obj, filterText);
        }

        private bool FilterIgnoredNetworks(object obj)
        {
            if (obj is ConnectableNetworkWithDevicesViewModel n)
                return FilterNetwork(_ignoredFilterText.Text?.ToLower() ?? string.Empty, n);
            return true;
        }

        private bool FilterIgnoredDevices(object obj)
        {
            if (obj is DiscoveredDeviceViewModel d)
                return FilterDevice(_ignoredFilterText.Text?.ToLower() ?? string.Empty, d);
            return true;
        }

        /// <summary>
        /// Shared by _ignoredDevices and _ignoredNetworks, since the header counts both.
        /// </summary>
        private void _ignoredDevices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IgnoredNetworksHeader));
        }

        private void _onlineNetworks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(OnlineNetworksHeader));
        }

        private void _availableNetworks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(AvailableNetworksHeader));
        }

        /// <summary>
        /// A lost device only updates the stability record and last-seen times; the lists are not
        /// rebuilt, so the row stays until the next UpdateAmpLists.
        /// </summary>
        private void DeviceLost(object sender, IDeviceDiscoveredInfo e)
        {
            Console.WriteLine($"ExplorerViewModel.DeviceLost -> {e.DeviceHandle}");
            _stability.Lost(e.DeviceHandle, e.OtherArrivalAdapters);
            foreach (var network in _availableNetworks)
            {
                network.UpdateLastSeenTime(e);
            }
        }



        /// <summary>
        /// A found device is recorded for stability with its local IP and triggers a full
        /// background rebuild through UpdateAmpLists.
        /// </summary>
        private void DeviceFound(object sender, IDeviceDiscoveredInfo e)
        {
            Console.WriteLine($"ExplorerViewModel.DeviceFound-> {e.DeviceHandle}");
            _stability.Found(e.DeviceHandle, e.LocalIpAddress);
            UpdateAmpLists();
            foreach (var network in _availableNetworks)
            {
                network.UpdateLastSeenTime(e);
            }
        }

        /// <summary>
        /// Takes the selected devices from the available networks and the selected red devices and
        /// puts their handles on the green list.
        /// </summary>
        private void ConnectHandler()
        {
            var onlineDevicesSelected = _availableNetworks.SelectMany(a => a.GetSelectedDevices());
            var ignoredSelected = _ignoredDevices.Where(a => a.IsSelected);
            var devicesSelected = onlineDevicesSelected.Union(ignoredSelected).ToList();
            var networksInIgnoredSelected = _ignoredNetworks.Where(a => a.IsSelected).ToList();

            _connectionSessionInfo.AddGreenItems(devicesSelected.Select(a => a.DeviceHandle).ToList());
            // The watcher is created lazily on the first connect and asked to dial the selected
            // devices straight away.
            _connectionWatcher.Value.DialUnconnectedGreens(devicesSelected.Select(a => a.DeviceInfo).ToList());

            // Runs off the calling thread. The selected ignored networks are read when the task
            // runs, and their addresses are converted to the same uint form used for the red-list
            // hash in NetworkInterfaces_CollectionChanged.
            Task.Run(() => RemoveNetworksFromRedList(
                _ignoredNetworks.Where(a => a.IsSelected).Select(a => (uint)a.Address.Address).ToArray()));
        }
        /// <summary>
        /// Puts selected online and red devices on the amber list. Only the online selection is
        /// later terminated, since red devices are not connected.
        /// </summary>
        private void DisconnectHandler()
        {
            var onlineDevicesSelected = _onlineNetworks.SelectMany(a => a.GetSelectedDevices()).ToList();
            var ignoredSelected = _ignoredDevices.Where(a => a.IsSelected);
            var devicesSelected = onlineDevicesSelected.Union(ignoredSelected).ToList();
            var networksInIgnoredSelected = _ignoredNetworks.Where(a => a.IsSelected).ToList();

            _connectionSessionInfo.AddAmberItems(devicesSelected.Select(a => a.DeviceHandle).ToList());

            // Red-list removal and session termination run on a background task; the device list
            // is materialised first so the task uses the selection made at click time.
            Task.Run(() =>
            {
                RemoveNetworksFromRedList(_ignoredNetworks.Where(a => a.IsSelected).Select(a => (uint)a.Address.Address).ToArray());
                DisconnectDevices(onlineDevicesSelected);
            });
        }

        /// <summary>
        /// Selected online and available devices get red handles, their selected adapter networks
        /// join the network red list, and selected online devices are terminated.
        /// </summary>
        private void IgnoreHandler()
        {
            var onlineDevicesSelected = _onlineNetworks.SelectMany(a => a.GetSelectedDevices()).ToList();
            var availableDevicesSelected = _availableNetworks.SelectMany(a => a.GetSelectedDevices()).ToList();
            var devicesSelected = onlineDevicesSelected.Union(availableDevicesSelected).ToList();
            var networksInIgnoredSelected = _ignoredNetworks.Where(a => a.IsSelected).ToList();

            _connectionSessionInfo.AddRedItems(devicesSelected.Select(a => a.DeviceHandle).ToList());
            Task.Run(() =>
            {
                // Unknown-adapter rows are excluded because they stand for no real network
                // address. The network selection is read when the task runs, not when the command
                // fires.
                AddNetworksToRedList(_availableNetworks.Where(a => a.IsSelected && !a.IsUnknownAdapter).Select(a => (uint)a.Address.Address)
                        .Union(_onlineNetworks.Where(a => a.IsSelected && !a.IsUnknownAdapter).Select(a => (uint)a.Address.Address))
                        .ToArray());
                DisconnectDevices(onlineDevicesSelected);
            });
        }

        /// <summary>
        /// Terminates each device on the physical supervisor; the resulting TerminateDevice event
        /// removes it from _devices.
        /// </summary>
        private void DisconnectDevices(List<DiscoveredDeviceViewModel> onlineDevicesSelected)
        {
            onlineDevicesSelected.ForEach(a => _attachedDevicesSupervisors.Physical.Terminate(a.DeviceHandle));
        }

        /// <summary>
        /// Any add or remove in _devices rebuilds the lists, so a device switches between a
        /// connected and a plain row.
        /// </summary>
        private void Devices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Console.WriteLine("ExplorerViewModel.Devices_CollectionChanged ->");
            UpdateAmpLists();
        }

        /// <summary>
        /// Existing devices are copied in before subscribing to the physical supervisor's events;
        /// AddPhysicalVm skips handles already present, so a device reported twice is added once.
        /// </summary>
        private void AttachToSupervisor()
        {
            using (var query = _deviceLogsQueryProvider.CreateExport())
            {
                var phys = _attachedDevicesSupervisors.Physical;
                phys.DevicesCopy.ForEach(d => AddPhysicalVm(d, query.Value));
                query.Dispose();
                phys.NewDeviceFound += PhysicalSupervisor_NewDeviceFound;
                phys.NewFallbackDeviceFound += PhysicalSupervisor_NewFallbackDeviceFound;
                phys.TerminateDevice += PhysicalSupervisor_TerminateDevice;
            }
        }
        /// <summary>
        /// Removal is by device handle, under the same lock used by AddPhysicalVm and
        /// UpdateAmpListsTask.
        /// </summary>
        private void PhysicalSupervisor_TerminateDevice(object sender, TerminateDeviceEventArgs e)
        {
            lock (_devices)
            {
                var item = _devices.FirstOrDefault(a => a.DeviceInfo.DeviceHandle == e.Device.DeviceInfo.DeviceHandle);
                if (item != null)
                {
                    _devices.Remove(item);
                }
            }
        }

        private void PhysicalSupervisor_NewFallbackDeviceFound(object sender, NewFallbackDeviceFoundEventArgs e)
        {
            Console.WriteLine("ExplorerViewModel.PhysicalSupervisor_NewFallbackDeviceFound ->");
            using (var query = _deviceLogsQueryProvider.CreateExport())
            {
                AddPhysicalVm(e.Device, query.Value);
            }
        }

        private void PhysicalSupervisor_NewDeviceFound(object sender, NewDeviceFoundEventArgs e)
        {
            Console.WriteLine("ExplorerViewModel.PhysicalSupervisor_NewDeviceFound ->");
            using (var query = _deviceLogsQueryProvider.CreateExport())
            {
                AddPhysicalVm(e.Device, query.Value);
            }
            Console.WriteLine("<-ExplorerViewModel.PhysicalSupervisor_NewDeviceFound");
        }

        /// <summary>
        /// The lookup and add happen under one lock, so concurrent found events cannot add the same
        /// handle twice.
        /// </summary>
        private void AddPhysicalVm(IDevice device, IDeviceLogsQueryProvider query)
        {
            Console.WriteLine("ExplorerViewModel.AddPhysicalVm ->");
            lock (_devices)
            {
                var existingDevice = _devices.FirstOrDefault(a => a.DeviceInfo.DeviceHandle == device.DeviceInfo.DeviceHandle);
                if (existingDevice == null)
                {
                    Console.WriteLine($"ExplorerViewModel.AddPhysicalVm adding {device.DeviceInfo.DeviceHandle}");
                    _devices.Add(device);
                }
                else
                {
                    Console.WriteLine($"ExplorerViewModel.AddPhysicalVm already got {existingDevice.DeviceInfo.DeviceHandle}");
                }
            }
            Console.WriteLine("<- ExplorerViewModel.AddPhysicalVm");
        }

        
        /// <summary>
        /// A network session change can move networks on or off the red list, so the adapter lists
        /// are rebuilt as on an interface change.
        /// </summary>
        private void NetworkSessionInfoChanged(object sender, INetworkConnectionSessionInfo e)
        {
            Console.WriteLine("ExplorerViewModel.NetworkSessionInfoChanged ->");
            NetworkInterfaces_CollectionChanged(this, null);
        }

        private void Supervisors_AvailabilityChanged(object sender, EventArgs e)
        {
            Console.WriteLine("ExplorerViewModel.Supervisors_AvailabilityChanged ->");
            AttachToSupervisor();
        }
        /// <summary>
        /// Rebuilds the three network lists from the current adapter snapshot and network red list,
        /// then schedules a device rebuild.
        /// </summary>
        private void NetworkInterfaces_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Console.WriteLine("NetworkInterfaces_CollectionChanged ->");
            var networkConnectionSessionInfo = _networkSessionInfoProvider.Fetch();
            // Red-listed networks are held as uint addresses; the lookup below converts each
            // adapter network address the same way before testing membership.
            var redHash = new HashSet<uint>(networkConnectionSessionInfo.GetNetworkRedList());
            var adapters = _networkInterfaces.Snapshot();
            // Pairs each adapter with each of its IPv4 networks, then splits the pairs into
            // red-listed (true) and not red-listed (false). A missing key yields an empty
            // sequence.
            var networksByRedListed = adapters.SelectMany(a => a.Ipv4Networks, (nic, address) => new { nic, address })
                .ToLookup(a => redHash.Contains((uint)a.address.Address.Address));
            // Non-red networks feed the online and available lists; red ones become ignored rows,
            // and the two command arguments are passed in reverse order.
            var connectableList = networksByRedListed[false].Select(a => new ConnectableNetworkViewModel(a.nic, a.address, _cantExecuteCommand, _canExecuteCommand)).ToList();
            var ignoreList = networksByRedListed[true].Select(a => new ConnectableNetworkViewModel(a.nic, a.address, _canExecuteCommand, _cantExecuteCommand)).ToList();

            // Collection edits run through SafeGuiInvoker, because bound ObservableCollections and
            // their views are updated here.
            SafeGuiInvoker.TryInvoke(() =>
            {
                Console.WriteLine($"Updating online {_onlineNetworks.Count} networks");
                // Fresh wrappers are created on every call, but UpdateTo keeps the existing
                // instance for any network its comparer treats as equal. The shared
                // unknown-adapter row is appended so it is never removed.
                UpdateTo(connectableList.Select(a => new ConnectableNetworkWithDevicesViewModel(a, _onlineFilterText, UpdateAllOnlineSelected, _eventAggregator, false, _networkInterfaces.Snapshot)).Append(_onlineUnknownAdapter).ToList(),
                    _onlineNetworks, _connectableNetworkWithDevicesVMComparer, OnlineDevicesChanged, UpdateSubscriptions);

                Console.WriteLine($"Updating available {_availableNetworks.Count} networks");
                UpdateTo(
                    connectableList.Select(a => new ConnectableNetworkWithDevicesViewModel(a, _availableFilterText, UpdateAllAvailableSelected, _eventAggregator, true, _networkInterfaces.Snapshot))
                        .Append(_availableUnknownAdapter).ToList(), _availableNetworks, _connectableNetworkWithDevicesVMComparer,
                    AvailableDevicesChanged, UpdateSubscriptions);

                Console.WriteLine("Updating ignored networks");
                UpdateTo(ignoreList, _ignoredNetworks, _connectableNetworkVMComparer, IgnoredDevicesChanged, UpdateSubscriptions);
            }, true);

            // Device placement depends on the adapter lists just rebuilt, so the device rebuild is
            // scheduled after them.
            UpdateAmpLists();
            Console.WriteLine("NetworkInterfaces_CollectionChanged <-");
        }

        /// <summary>
        /// The argument is not used; the flag is recomputed from every network. An empty list gives
        /// false.
        /// </summary>
        private void UpdateAllAvailableSelected(bool selectionState)
        {
            AllAvailableSelected = _availableNetworks.Any() && _availableNetworks.All(a =>
                                       a.AreAllSelected());
        }

        private void UpdateAllOnlineSelected(bool selectState)
        {
            AllOnlineSelected = _onlineNetworks.Any() && _onlineNetworks.All(a =>
                                    a.AreAllSelected());
        }

        /// <summary>
        /// True only when the new state is true and every ignored network and device is selected;
        /// with both collections empty, a true state gives true.
        /// </summary>
        private void UpdateAllIgnoreSelected(bool newSelecttionState)
        {
            AllIgnoredSelected = newSelecttionState && (_ignoredNetworks.All(n => n.IsSelected)
            && _ignoredDevices.All(a => a.IsSelected));
        }

        /// <summary>
        /// Removes networks no longer in use, and adds new networks.
        /// This is clunky but at least it keeps the existing instance of network VMs.
        /// </summary>
        /// <typeparam name="T">Network view model type</typeparam>
        /// <param name="networks">List of networks we should use.</param>
        /// <param name="collection">Collection to update</param>
        /// <param name="comparer">Comparer to check for value identity</param>
        /// <param name="notificationHandler">Event handler for collection changed</param>
        private void UpdateTo<T>(List<T> networks, ObservableCollection<T> collection, IEqualityComparer<T> comparer,
                                 System.Collections.Specialized.NotifyCollectionChangedEventHandler notificationHandler, Action<List<T>, List<T>, System.Collections.Specialized.NotifyCollectionChangedEventHandler> subscriber)
        {
            // The collection itself is the lock, the same object UpdateAmpListsTask locks before
            // snapshotting the lists.
            lock (collection)
            {
                // Example: collection {A, B} and networks {B', C}, where B' equals B by the
                // comparer. A is removed, C is added, and the original B stays because Except
                // yields items from its first sequence.
                var toRemove = collection.Except(networks, comparer).ToList();
                var toAdd = networks.Except(collection, comparer).ToList();

                Console.WriteLine($"ExplorerViewModel.UpdateTo removing {toRemove.Count}: {string.Join(",", toRemove)}");
                toRemove.ForEach(a => collection.Remove(a));
                Console.WriteLine($"ExplorerViewModel.UpdateTo adding {toAdd.Count}: {string.Join(",", toAdd)}");
                collection.AddRange(toAdd);
                // Each list passes a callback that moves the Devices change subscription from
                // removed networks to added ones, so header notifications follow the current rows.
                subscriber(toRemove, toAdd, notificationHandler);
            }
        }

        /// <summary>
        /// Unsubscribing removed networks keeps them from raising headers for a list they no longer
        /// belong to.
        /// </summary>
        private void UpdateSubscriptions(List<ConnectableNetworkWithDevicesViewModel> toRemove,
                                         List<ConnectableNetworkWithDevicesViewModel> toAdd,
                                         System.Collections.Specialized.NotifyCollectionChangedEventHandler subscriber)
        {
            toRemove.ForEach(a => a.Devices.CollectionChanged -= subscriber);
            toAdd.ForEach(a => a.Devices.CollectionChanged += subscriber);

        }   
        private void UpdateSubscriptions(List<ConnectableNetworkViewModel> toRemove,
                                 List<ConnectableNetworkViewModel> toAdd,
                                 System.Collections.Specialized.NotifyCollectionChangedEventHandler subscriber)
        {

        }

        private void OnlineDevicesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(OnlineNetworksHeader));
        }

        private void AvailableDevicesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(AvailableNetworksHeader));
        }

        private void IgnoredDevicesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IgnoredNetworksHeader));
        }

        /// <summary>
        /// The network session is fetched on each call rather than cached; the resulting session
        /// change re-enters NetworkSessionInfoChanged.
        /// </summary>
        private void AddNetworksToRedList(uint[] addresses)
        {
            var networkConnectionSessionInfo = _networkSessionInfoProvider.Fetch();
            networkConnectionSessionInfo.AddNetworksToRedList(addresses);
        }

        private void RemoveNetworksFromRedList(uint[] addresses)
        {
            var networkConnectionSessionInfo = _networkSessionInfoProvider.Fetch();
            networkConnectionSessionInfo.RemoveNetworksFromRedList(addresses);
        }
        /// <summary>
        /// Handle-list edits from the Connect, Disconnect and Ignore commands change this session,
        /// so the device lists are rebuilt.
        /// </summary>
        private void SessionInfo_SessionChanged(object sender, IDeviceConnectionSessionInfo e)
        {
            Console.WriteLine("ExplorerViewModel.SessionInfo_SessionChanged ->");
            UpdateAmpLists();
            Console.WriteLine("SessionInfo_SessionChanged <-");
        }

        // Schedule UpdateAmpListsTask, recovering from any exceptions.
        private Task UpdateAmpLists()
        {
            return Task.Run(async () =>
            {
                // The lock only guards the assignment; each call starts its own run, and
                // _updateTask keeps the latest one.
                lock (this)
                {
                    _updateTask = Task.Run(UpdateAmpListsTask);
                }
                try
                {
                    await _updateTask.ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    Console.WriteLine("ExplorerViewModel.UpdateAmpLists: Caught error " + e.Message + ".");
                }

            });
        }
        /// <summary>
        /// Updates online/available/ignored list based on the local devices discovered and session info.
        /// </summary>
        private void UpdateAmpListsTask()
        {
            Console.WriteLine("ExplorerViewModel.UpdateAmpListsTask ->");
            // Works on copies so the supervisor and _devices can change while the placement runs.
            var discoveredDevicesCopy = _availableDevicesSupervisor.DiscoveredDevicesCopy();
            Dictionary<uint, IDevice> attachedDevicesCopy;
            lock (_devices)
            {
                // Indexed by handle so green devices that are also physically attached become
                // connected rows below.
                attachedDevicesCopy = _devices.ToDictionary(a => a.DeviceInfo.DeviceHandle, a => a);
            }
            Console.WriteLine($"UpdateAmpListsTask discoveredDevicesCopy ({discoveredDevicesCopy.Count}): {string.Join(",", discoveredDevicesCopy.Select(a => a.DeviceHandle.ToString("x")))}");

            // A single snapshot keeps the three handle lists and the mode consistent with one
            // another for this run.
            var connectionSnapshot = _connectionSessionInfo.GetSnapshot();

            var greenHash = new HashSet<uint>(connectionSnapshot.GreenList);
            var amberHash = new HashSet<uint>(connectionSnapshot.AmberList);
            var redHash = new HashSet<uint>(connectionSnapshot.RedList);
            var mode = connectionSnapshot.ConnectionMode;

            // The order of the checks sets precedence: green wins over red, and red wins over
            // amber. A handle on both the green and red lists is therefore treated as green. A
            // device on no list goes green when the mode is GreenByDefault and amber otherwise.
            var items = discoveredDevicesCopy.ToLookup(a => greenHash.Contains(a.DeviceHandle)
                            ? ConnectionChoice.Green
                            : redHash.Contains(a.DeviceHandle)
                                ? ConnectionChoice.Red
                                : amberHash.Contains(a.DeviceHandle)
                                    ? ConnectionChoice.Amber
                                    : mode == DefaultConnectionMode.GreenByDefault
                                        ? ConnectionChoice.Green
                                        : ConnectionChoice.Amber);

            // Green devices that are attached get a ConnectedDeviceViewModel; otherwise a plain
            // row stamped with the current UTC time as last seen.
            var greenList = items[ConnectionChoice.Green].Select(a =>
                {
                    if (attachedDevicesCopy.TryGetValue(a.DeviceHandle, out var attachedDevice))
                    {
                        return (DiscoveredDeviceViewModel)new ConnectedDeviceViewModel(attachedDevice, a,
                            _cantExecuteCommand, _canExecuteCommand,
                            _canExecuteCommand, UpdateAllOnlineSelected);
                    }

                    var vm = new DiscoveredDeviceViewModel(a, _cantExecuteCommand, _canExecuteCommand,
                        _canExecuteCommand, UpdateAllOnlineSelected);
                    vm.UpdateLastSeenTime(DateTime.UtcNow);
                    return vm;
                })
                .ToList();
            // Amber rows report selection to the available list and red rows to the ignored list,
            // so each select-all flag tracks its own pane.
            var amberList = items[ConnectionChoice.Amber].Select(a => new DiscoveredDeviceViewModel(a, _canExecuteCommand, _cantExecuteCommand, _canExecuteCommand, UpdateAllAvailableSelected)).ToList();
            var redList = items[ConnectionChoice.Red].Select(a => new DiscoveredDeviceViewModel(a, _canExecuteCommand, _canExecuteCommand, _cantExecuteCommand, UpdateAllIgnoreSelected)).ToList();


            var adapters = _networkInterfaces.Snapshot();
            // Addresses of the local IPv4 networks; PlaceEach places each discovered device
            // against these, giving an address and a source.
            var wired = new HashSet<IPAddress>(adapters.SelectMany(a => a.Ipv4Networks).Select(n => n.Address));
            var placements = NetworkPlacement.PlaceEach(discoveredDevicesCopy, wired);
            // Groups device IPs and other-arrival adapters by placement address, so each network
            // and device can see its peers.
            var deviceIpsByPlacement = discoveredDevicesCopy.ToLookup(a => placements[a].Address, a => a.LocalIpAddress);
            var alsoHeardOnByPlacement = discoveredDevicesCopy.ToLookup(
                a => placements[a].Address, a => a.OtherArrivalAdapters);
            // For devices heard on the chosen adapter and placed on a known network, maps the
            // handle to that placement; duplicate handles keep the first entry.
            var chosenPlacedAddress = discoveredDevicesCopy
                .Where(a => a.IsChosenAdapter && !placements[a].Address.Equals(NetworkPlacement.UnknownAdapter))
                .GroupBy(a => a.DeviceHandle)
                .ToDictionary(g => g.Key, g => placements[g.First()].Address);
            // Maps a local network address to its first (adapter, network) pair; if two adapters
            // share an address the later one is ignored.
            var adapterByLocalIp = adapters
                .SelectMany(a => a.Ipv4Networks, (adapter, network) => (adapter, network))
                .GroupBy(a => a.network.Address)
                .ToDictionary(g => g.Key, g => g.First());

            foreach (var d in greenList.Concat(amberList).Concat(redList))
            {
                Debug.Assert(placements.ContainsKey(d.DeviceInfo), "Can't find device " + d.DeviceHandle);
                var placement = placements[d.DeviceInfo];
                // When the placement is unknown, the lookup fails and landing stays the default
                // tuple, so ForDevice receives null adapter and network.
                adapterByLocalIp.TryGetValue(placement.Address, out var landing);
                var deviceIp = d.DeviceInfo.LocalIpAddress;
                var alsoHeard = d.DeviceInfo.OtherArrivalAdapters;
                // A chosen adapter is only considered when the device was also heard on other
                // adapters and has a chosen placement.
                IPAddress chosen = alsoHeard.Count > 0 && chosenPlacedAddress.TryGetValue(d.DeviceHandle, out var mapped) ? mapped : null;
                d.ObservedSource = placement.Source;
                // The adapter name is shown only when the chosen adapter differs from where the
                // device was placed.
                d.ConnectedViaAdapterName = chosen == null || chosen.Equals(placement.Address)
                    ? null
                    : NetworkIssues.AdapterName(chosen, adapters);
                // Peer IPs exclude the device's own IP, so a duplicate address on the same network
                // shows up only if another device uses it.
                d.SetNetworkIssue(NetworkIssues.ForDevice(deviceIp, landing.adapter, landing.network,
                    deviceIpsByPlacement[placement.Address].Where(ip => !ip.Equals(deviceIp)), adapters,
                    _stability.IsUnstable(d.DeviceHandle),
                    alsoHeard, chosen));
            }


            // Lookups return an empty sequence for a missing key, so a network with no devices
            // gets an empty list and is cleared.
            var greenByPlacement = greenList.ToLookup(a => placements[a.DeviceInfo].Address);
            var amberByPlacement = amberList.ToLookup(a => placements[a.DeviceInfo].Address);

            var ct = _cts.Token;
            Console.WriteLine($"Adding {greenList.Count} devices from green list to _onlineNetworks");
            // The lock covers only the snapshot; each network updates on its own thread-pool task,
            // which is not awaited. The unknown-adapter row gets no adapter issue.
            lock (_onlineNetworks)
            {
                _onlineNetworks.ToList().ForEach(_ => Task.Run(() =>
                {
                    return _.UpdateDeviceList(greenByPlacement[_.Address],
                        _.IsUnknownAdapter ? null : NetworkIssues.ForAdapter(_.Adapter, _.Network, adapters,
                            deviceIpsByPlacement[_.Address], alsoHeardOnByPlacement[_.Address]), "green", ct);
                }, ct));
            }

            Console.WriteLine($"Adding {amberList.Count} devices from amber list to _availableNetworks");
            lock (_availableNetworks)
            {
                _availableNetworks.ToList().ForEach(_ => Task.Run(() =>
                {
                    return _.UpdateDeviceList(amberByPlacement[_.Address],
                            _.IsUnknownAdapter ? null : NetworkIssues.ForAdapter(_.Adapter, _.Network, adapters,
                                deviceIpsByPlacement[_.Address], alsoHeardOnByPlacement[_.Address]), "amber", ct);
                }, ct));
            }
            // Red devices are rebuilt wholesale rather than diffed, on the GUI thread because the
            // collection is bound.
            SafeGuiInvoker.TryInvoke(
                () =>
                {
                    _ignoredDevices.Clear();
                    _ignoredDevices.AddRange(redList);
                }, true);

            Console.WriteLine("ExplorerViewModel.UpdateAmpListsTask <-");
        }

        /// <summary>
        /// Cancels pending device-list updates and detaches from the physical supervisor; the other
        /// event subscriptions stay in place.
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();
            _cts.Dispose();
            IDeviceSupervisorProvider phys = _attachedDevicesSupervisors.Physical;
            phys.NewDeviceFound -= PhysicalSupervisor_NewDeviceFound;
            phys.NewFallbackDeviceFound -= PhysicalSupervisor_NewFallbackDeviceFound;
            phys.TerminateDevice -= PhysicalSupervisor_TerminateDevice;
        }

        #region IDropTarget
        /// <summary>
        /// Only ToggleSelectedViewModel payloads are accepted, as a move.
        /// </summary>
        public void DragEnter(IDropInfo dropInfo)
        {
            if (dropInfo.Data is ToggleSelectedViewModel)
                dropInfo.Effects = System.Windows.DragDropEffects.Move;
        }

        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is ToggleSelectedViewModel)
            {
                dropInfo.Effects = System.Windows.DragDropEffects.Move;
                dropInfo.Data = dropInfo.Data;
            }
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// The drop target's zone picks the action for the current selection: the online pane
        /// connects, the available pane disconnects and the ignored pane ignores. Other zones do
        /// nothing.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            var zone = DropZone.GetZoneId(dropInfo.VisualTarget);
            if (zone == "OnlineNetworks")
            {
                ConnectHandler();
            }
            else if (zone == "AvailableNetworks")
            {
                DisconnectHandler();
            }
            else if (zone == "IgnoredNetworks")
            {
                IgnoreHandler();
            }
        }

        #endregion

        /// <summary>
        /// The three classes a discovered device can fall into, used as lookup keys in
        /// UpdateAmpListsTask.
        /// </summary>
        private enum ConnectionChoice { Green, Red, Amber }
    }
}
