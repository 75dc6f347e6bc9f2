/*
 * Builds the explorer's four lists (online networks, available networks, ignored networks and
 * ignored devices) and moves devices and networks between them through commands or drag-and-drop.
 * Local IPv4 interface addresses are split by the session's network red list: addresses on it
 * become ignored networks, and every other address becomes both an online and an available network
 * entry. Discovered devices are sorted into green, amber and red from the device session snapshot,
 * then pushed into the online networks, the available networks or the ignored-device list.
 * Connect, Disconnect and Ignore write device handles and network addresses back to the session
 * lists and terminate selected online devices. Supervisor, interface and session events all lead
 * to NetworkInterfaces_CollectionChanged or UpdateAmpLists, which build view models off the GUI
 * thread and change their own collections through SafeGuiInvoker.
 */
using GongSolutions.Wpf.DragDrop;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.NetworkConfig.Explorer.Module.Comparers;
using Daltetia.NetworkConfig.Explorer.Module.Model;
using Daltetia.Session;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
	/// <summary>
	/// The Shared creation policy makes the MEF container hand out a single instance, so every
	/// importer sees the same lists and subscriptions.
	/// </summary>
	[Export(typeof(ExplorerViewModel))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class ExplorerViewModel : BindableBase, IDisposable, IDropTarget
	{
		/// <summary>
		/// Filtered views for binding. The online and available views sort by AddressLong
		/// ascending, and the two ignored views are unsorted.
		/// </summary>
		public ICollectionView OnlineNetworks { get; }
		public ICollectionView AvailableNetworks { get; }
		public ICollectionView IgnoredNetworks { get; }
		public ICollectionView IgnoredDevices { get; }
		/// <summary>
		/// Attached physical devices, kept unique by DeviceInfo.DeviceHandle. Each shown read and
		/// write locks on the collection itself, because UpdateAmpListsTask reads it on a pool
		/// thread.
		/// </summary>
		readonly ObservableCollection<IDevice> _devices = new ObservableCollection<IDevice>();
		private readonly NetworkInterfacesProvider _networkInterfaces;
		private readonly ExportFactory<IDeviceLogsQueryProvider> _deviceLogsQueryProvider;
		private readonly IDeviceConnectionSessionInfo _connectionSessionInfo;
		private readonly INetworkConnectionSessionInfoProvider _networkSessionInfoProvider;
		private readonly AttachedDeviceSupervisors _attachedDevicesSupervisors;
		private readonly AvailableDeviceSupervisor _availableDevicesSupervisor;
		ICommand _connectCommand;
		ICommand _disconnectCommand;
		ICommand _ignoreCommand;
		/// <summary>
		/// No-op commands whose CanExecute is fixed at false or true. They are handed to child view
		/// models to disable or enable one action per item.
		/// </summary>
		ICommand _cantExecuteCommand = new DelegateCommand(() => { }, () => false);
		ICommand _canExecuteCommand = new DelegateCommand(() => { }, () => true);
		private readonly IEventAggregator _eventAggregator;
		/// <summary>
		/// The online and available lists hold separate wrapper instances over the same connectable
		/// networks, each tied to its own filter and select-all callback.
		/// </summary>
		private readonly ObservableCollection<ConnectableNetworkWithDevicesViewModel> _onlineNetworks = new ObservableCollection<ConnectableNetworkWithDevicesViewModel>();
		private readonly ObservableCollection<ConnectableNetworkWithDevicesViewModel> _availableNetworks = new ObservableCollection<ConnectableNetworkWithDevicesViewModel>();
		private readonly ObservableCollection<ConnectableNetworkViewModel> _ignoredNetworks = new ObservableCollection<ConnectableNetworkViewModel>();
		private readonly ObservableCollection<DiscoveredDeviceViewModel> _ignoredDevices = new ObservableCollection<DiscoveredDeviceViewModel>();
		/// <summary>
		/// The most recent rebuild task started by UpdateAmpLists, assigned under lock(this).
		/// </summary>
		private Task _updateTask;
		/// <summary>
		/// Cancelled in Dispose. Its token is passed to every per-network UpdateDeviceList task.
		/// </summary>
		private readonly CancellationTokenSource _cts = new CancellationTokenSource();
		/// <summary>
		/// The same object is also handed to each network wrapper. A change to its Text refreshes
		/// the matching view through the handlers added in the constructor.
		/// </summary>
		private CollectionFilter _onlineFilterText = new CollectionFilter();
		private CollectionFilter _availableFilterText = new CollectionFilter();
		private readonly CollectionViewSource _onlineNetworksViewSrc;
		private readonly CollectionViewSource _availableNetworksViewSrc;
		private readonly CollectionViewSource _ignoredNetworksViewSrc;
		private readonly CollectionViewSource _ignoredDevicesViewSrc;
		private CollectionFilter _ignoredFilterText = new CollectionFilter();
		private ICommand _selectAllOnline;
		/// <summary>
		/// The SelectAll commands push these flags down to the children, and the UpdateAll*Selected
		/// callbacks recompute them from the children's state.
		/// </summary>
		private bool _allOnlineSelected;
		private ICommand _selectAllAvailable;
		private bool _allAvailableSelected;
		private ICommand _selectAllIgnored;
		private bool _allIgnoredSelected;

		[ImportingConstructor]
		public ExplorerViewModel(
			IEventAggregator eventAggregator,
			AttachedDeviceSupervisors attachedSupervisors,
			AvailableDeviceSupervisor availableSupervisors,
			ExportFactory<IDeviceLogsQueryProvider> deviceLogsQueryProvider,
			INetworkConnectionSessionInfoProvider networkSessionInfoProvider,
			NetworkInterfacesProvider networkInterfaces, IDeviceConnectionSessionInfoProvider connectionSessionInfoProvider)
		{
			_connectCommand = new DelegateCommand(ConnectHandler);
			_disconnectCommand = new DelegateCommand(DisconnectHandler);
			_ignoreCommand = new DelegateCommand(IgnoreHandler);
			_eventAggregator = eventAggregator;
			_deviceLogsQueryProvider = deviceLogsQueryProvider;
			_attachedDevicesSupervisors = attachedSupervisors;
			_availableDevicesSupervisor = availableSupervisors;
			// The device session is fetched once and kept. Later SessionChanged events only
			// trigger a rebuild and never replace this reference.
			_connectionSessionInfo = connectionSessionInfoProvider.Fetch();
			_availableDevicesSupervisor.DeviceFound += DeviceFound;
			_availableDevicesSupervisor.DeviceLost += DeviceLost;
			_networkSessionInfoProvider = networkSessionInfoProvider;
			_networkInterfaces = networkInterfaces;
			_networkInterfaces.NetworkInterfaces.CollectionChanged += NetworkInterfaces_CollectionChanged;
			_networkSessionInfoProvider.SessionChanged += NetworkSessionInfoChanged;
			connectionSessionInfoProvider.SessionChanged += SessionInfo_SessionChanged;
			_devices.CollectionChanged += Devices_CollectionChanged;

			// Fills the network lists right away. The handler ignores its null event args. This
			// runs before the header handlers below are attached and before the views exist, so
			// this first fill raises no header notification.
			NetworkInterfaces_CollectionChanged(this, null);
			_attachedDevicesSupervisors.AvailabilityChanged += Supervisors_AvailabilityChanged;
			// If Virtual is already set, the availability handler is removed again and the
			// physical supervisor is attached now. Otherwise attachment waits for
			// AvailabilityChanged.
			if (_attachedDevicesSupervisors.Virtual != null)
			{
				_attachedDevicesSupervisors.AvailabilityChanged -= Supervisors_AvailabilityChanged;
				AttachToSupervisor();
			}
			_onlineNetworks.CollectionChanged += _onlineNetworks_CollectionChanged;
			_availableNetworks.CollectionChanged += _availableNetworks_CollectionChanged;
			_ignoredDevices.CollectionChanged += _ignoredDevices_CollectionChanged;
			// Both ignored collections share one handler, because the ignored header counts
			// devices plus networks.
			_ignoredNetworks.CollectionChanged += _ignoredDevices_CollectionChanged;

			_onlineNetworksViewSrc = new CollectionViewSource { Source = _onlineNetworks };
			OnlineNetworks = _onlineNetworksViewSrc.View;
			// FilterNetwork accepts every network, so these views never hide a network by its
			// text. The same CollectionFilter objects also go to each network wrapper.
			OnlineNetworks.Filter = FilterOnlineDevices;
			OnlineNetworks.SortDescriptions.Add(new SortDescription(nameof(ConnectableNetworkWithDevicesViewModel.AddressLong), ListSortDirection.Ascending));

			_availableNetworksViewSrc = new CollectionViewSource { Source = _availableNetworks };
			AvailableNetworks = _availableNetworksViewSrc.View;
			AvailableNetworks.Filter = FilterAvailableDevices;
			AvailableNetworks.SortDescriptions.Add(new SortDescription(nameof(ConnectableNetworkWithDevicesViewModel.AddressLong), ListSortDirection.Ascending));

			_ignoredNetworksViewSrc = new CollectionViewSource { Source = _ignoredNetworks };
			IgnoredNetworks = _ignoredNetworksViewSrc.View;
			IgnoredNetworks.Filter = FilterIgnoredNetworks;

			_ignoredDevicesViewSrc = new CollectionViewSource { Source = _ignoredDevices };
			IgnoredDevices = _ignoredDevicesViewSrc.View;
			IgnoredDevices.Filter = FilterIgnoredDevices;

			_selectAllOnline = new DelegateCommand(SelectAllOnline);
			_selectAllAvailable = new DelegateCommand(SelectAllAvailable);
			_selectAllIgnored = new DelegateCommand(SelectAllIgnored);

			// Only a change of Text refreshes a view. The ignored filter refreshes both ignored
			// views, since both read _ignoredFilterText.
			_onlineFilterText.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(CollectionFilter.Text)) { OnlineNetworks.Refresh(); } };
			_availableFilterText.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(CollectionFilter.Text)) { AvailableNetworks.Refresh(); } };
			_ignoredFilterText.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(CollectionFilter.Text)) { IgnoredNetworks.Refresh(); IgnoredDevices.Refresh(); } };
		}

		/// <summary>
		/// Passes the current AllOnlineSelected value to SetDeviceSelection on every online
		/// network. It does not toggle the value.
		/// </summary>
		private void SelectAllOnline()
		{
			SetAllSelection(_onlineNetworks, _allOnlineSelected);
		}

		private void SelectAllAvailable()
		{
			SetAllSelection(_availableNetworks , _allAvailableSelected);
		}

		private static void SetAllSelection(IEnumerable<ConnectableNetworkWithDevicesViewModel> vms, bool selected)
		{
			foreach (var availableNetwork in vms)
			{
				availableNetwork.SetDeviceSelection(selected);
			}
		}

		/// <summary>
		/// Unlike the network lists, ignored networks and ignored devices are selected directly
		/// through IsSelected.
		/// </summary>
		private void SelectAllIgnored()
		{
			foreach (var availableNetwork in _ignoredNetworks)
			{
				availableNetwork.IsSelected = _allIgnoredSelected;
			}
			foreach (var availableNetwork in _ignoredDevices)
			{
				availableNetwork.IsSelected = _allIgnoredSelected;
			}
		}

		private bool FilterOnlineDevices(object obj)
		{
			// Lower-casing makes the device match case-insensitive. A null filter or null text
			// becomes empty, and Contains accepts an empty string for any input, so nothing is
			// hidden.
			var filterText = _onlineFilterText?.Text?.ToLower() ?? string.Empty;
			return FilterDeviceOrNetwork(obj, filterText);
		}

		private static bool FilterDeviceOrNetwork(object obj, string filterText)
		{
			// Items of neither type are kept.
			if (obj is ConnectableNetworkWithDevicesViewModel network)
			{
				return FilterNetwork(filterText, network);
			}
			if (obj is DiscoveredDeviceViewModel device)
			{
				return FilterDevice(filterText, device);
			}
			return true;
		}

		/// <summary>
		/// Accepts every network, whatever the text.
		/// </summary>
		private static bool FilterNetwork(string filterText, ConnectableNetworkWithDevicesViewModel network)
		{
			return true;
		}

		/// <summary>
		/// Substring match on the lower-cased name, OEM model name or IP address text. For example,
		/// the text "192.168" keeps a device whose LocalIpAddress prints as 192.168.1.20.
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

		/// <summary>
		/// Only ConnectableNetworkWithDevicesViewModel items reach FilterNetwork, which accepts
		/// them all. Every other item is kept.
		/// </summary>
		private bool FilterIgnoredNetworks(object obj)
		{
			if (obj is ConnectableNetworkWithDevicesViewModel network)
			{
				var filterText = _ignoredFilterText.Text?.ToLower() ?? string.Empty;
				return FilterNetwork(filterText, network);
			}
			return true;
		}

		/// <summary>
		/// Items that are not DiscoveredDeviceViewModel are kept. Devices are matched by name,
		/// model or address against the shared ignored text.
		/// </summary>
		private bool FilterIgnoredDevices(object obj)
		{
			if (obj is DiscoveredDeviceViewModel device)
			{
				var filterText = _ignoredFilterText.Text?.ToLower() ?? string.Empty;
				return FilterDevice(filterText, device);
			}
			return true;
		}

		/// <summary>
		/// Each header is a computed property, so a change to its source collection only needs a
		/// notification to be re-read.
		/// </summary>
		private void _ignoredDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(IgnoredNetworksHeader));
		}

		private void _onlineNetworks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(OnlineNetworksHeader));
		}

		private void _availableNetworks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(AvailableNetworksHeader));
		}

		/// <summary>
		/// A lost device does not rebuild the lists. The event only goes to each available network
		/// so it can update its last-seen time.
		/// </summary>
		private void DeviceLost(object sender, IDeviceDiscoveredInfo e)
		{
			Console.WriteLine($"ExplorerViewModel.DeviceLost -> {e.DeviceHandle}");
			foreach (var available in _availableNetworks)
			{
				available.UpdateLastSeenTime(e);
			}
		}
		/// <summary>
		/// Starts a rebuild without awaiting it. The last-seen updates below may therefore run
		/// against the network instances from before that rebuild.
		/// </summary>
		private void DeviceFound(object sender, IDeviceDiscoveredInfo e)
		{
			Console.WriteLine($"ExplorerViewModel.DeviceFound-> {e.DeviceHandle}");

			UpdateAmpLists();

			foreach (var available in _availableNetworks)
			{
				available.UpdateLastSeenTime(e);
			}
		}


		/// <summary>
		/// Selected available devices and selected ignored devices are added to the green list.
		/// Union drops entries repeated under the view models' equality. No device is terminated
		/// here.
		/// </summary>
		private void ConnectHandler()
		{
			var onlineDevicesSelected = _availableNetworks.SelectMany(a => a.GetSelectedDevices())
				.Union(_ignoredDevices.Where(a => a.IsSelected))
				.ToList();

			var networksToRemoveFromRedList = _ignoredNetworks.Where(a => a.IsSelected).ToList();
			_connectionSessionInfo.AddGreenItems(onlineDevicesSelected.Select(a => a.DeviceHandle).ToList());
			// Runs on a pool thread and reads the ignored networks' selection when it runs.
			// (uint)Address.Address is the same IPv4-to-uint conversion used for the red-list
			// lookup in NetworkInterfaces_CollectionChanged, so the values line up.
			Task.Run(() => RemoveNetworksFromRedList(_ignoredNetworks.Where(a => a.IsSelected).Select(a => (uint)a.Address.Address).ToArray()));
		}

		/// <summary>
		/// Selected online and ignored devices go to the amber list. Selected ignored networks
		/// leave the red list. Only the selected online devices are terminated, off the GUI thread.
		/// </summary>
		private void DisconnectHandler()
		{
			var onlineDevicesSelected = _onlineNetworks.SelectMany(a => a.GetSelectedDevices()).ToList();
			var ignoredDevicesSelected = _ignoredDevices.Where(a => a.IsSelected);
			var devicesSelectedToDisconnect = onlineDevicesSelected.Union(ignoredDevicesSelected).ToList();
			var networksToRemoveFromRedList = _ignoredNetworks.Where(a => a.IsSelected).ToList();
			_connectionSessionInfo.AddAmberItems(devicesSelectedToDisconnect.Select(a => a.DeviceHandle).ToList());

			Task.Run(() =>
			{
				RemoveNetworksFromRedList(_ignoredNetworks.Where(a => a.IsSelected).Select(a => (uint)a.Address.Address).ToArray());

				DisconnectDevices(onlineDevicesSelected);
			});
		}

		/// <summary>
		/// Selected online and available devices go to the device red list. Selected online devices
		/// are then terminated after the network red list is updated.
		/// </summary>
		private void IgnoreHandler()
		{
			var onlineDevicesSelected = _onlineNetworks.SelectMany(a => a.GetSelectedDevices()).ToList();
			var availableDevicesSelected = _availableNetworks.SelectMany(a => a.GetSelectedDevices()).ToList();
			var devicesSelectedToDisconnect = onlineDevicesSelected.Union(availableDevicesSelected).ToList();
			var networksToRemoveFromRedList = _ignoredNetworks.Where(a => a.IsSelected).ToList();
			_connectionSessionInfo.AddRedItems(devicesSelectedToDisconnect.Select(a => a.DeviceHandle).ToList());

			Task.Run(() =>
			{
				// Union works on the uint addresses. A network selected in both the online and
				// available lists, which come from the same interfaces, is sent once.
				AddNetworksToRedList(_availableNetworks.Where(a => a.IsSelected).Select(a => (uint)a.Address.Address).Union(
					_onlineNetworks.Where(a => a.IsSelected).Select(a => (uint)a.Address.Address)).ToArray());

				DisconnectDevices(onlineDevicesSelected);
			});
		}

		private void DisconnectDevices(List<DiscoveredDeviceViewModel> onlineDevicesSelected)
		{
			// Terminates each listed device by handle through the physical supervisor, in list
			// order.
			onlineDevicesSelected.ForEach(a => _attachedDevicesSupervisors.Physical.Terminate(a.DeviceHandle));
		}

		/// <summary>
		/// Adding or removing an attached device can turn a green entry from discovered into
		/// connected, so the device lists are rebuilt.
		/// </summary>
		private void Devices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Console.WriteLine($"ExplorerViewModel.Devices_CollectionChanged ->");
			UpdateAmpLists();
		}

		private void AttachToSupervisor()
		{
			// Adds the devices the physical supervisor already holds, then subscribes for later
			// ones. AddPhysicalVm's handle check keeps a device reported by both paths from being
			// added twice.
			using (var query = _deviceLogsQueryProvider.CreateExport())
			{
				var supervisor = _attachedDevicesSupervisors.Physical;
				supervisor.DevicesCopy.ForEach(d => AddPhysicalVm(d, query.Value));
				query.Dispose();
				supervisor.NewDeviceFound += PhysicalSupervisor_NewDeviceFound;
				supervisor.NewFallbackDeviceFound += PhysicalSupervisor_NewFallbackDeviceFound;
				supervisor.TerminateDevice += PhysicalSupervisor_TerminateDevice;
			}
		}

		private void PhysicalSupervisor_TerminateDevice(object sender, TerminateDeviceEventArgs e)
		{
			lock (_devices)
			{
				// Matches by DeviceHandle, not by reference. An unknown handle is ignored.
				var existing = _devices.FirstOrDefault(a => a.DeviceInfo.DeviceHandle == e.Device.DeviceInfo.DeviceHandle);
				if (existing != null)
				{
					_devices.Remove(existing);
				}
			}
		}

		/// <summary>
		/// Fallback discoveries are handled exactly like regular ones.
		/// </summary>
		private void PhysicalSupervisor_NewFallbackDeviceFound(object sender, NewFallbackDeviceFoundEventArgs e)
		{
			Console.WriteLine($"ExplorerViewModel.PhysicalSupervisor_NewFallbackDeviceFound ->");
			using (var query = _deviceLogsQueryProvider.CreateExport())
			{
				AddPhysicalVm(e.Device, query.Value);
			}
		}

		private void PhysicalSupervisor_NewDeviceFound(object sender, NewDeviceFoundEventArgs e)
		{
			Console.WriteLine($"ExplorerViewModel.PhysicalSupervisor_NewDeviceFound ->");
			using (var query = _deviceLogsQueryProvider.CreateExport())
			{
				AddPhysicalVm(e.Device, query.Value);
			}
			Console.WriteLine("<-ExplorerViewModel.PhysicalSupervisor_NewDeviceFound");
		}

		private void AddPhysicalVm(IDevice device, IDeviceLogsQueryProvider query)
		{
			Console.WriteLine($"ExplorerViewModel.AddPhysicalVm ->");
			lock (_devices)
			{
				// Only the first instance seen for a DeviceHandle is kept; later ones are dropped.
				// UpdateAmpListsTask's ToDictionary depends on this uniqueness.
				var existing = _devices.FirstOrDefault(a => a.DeviceInfo.DeviceHandle == device.DeviceInfo.DeviceHandle);
				if (existing == null)
				{
					Console.WriteLine($"ExplorerViewModel.AddPhysicalVm adding {device.DeviceInfo.DeviceHandle}");
					// UpdateAmpLists only schedules work, so the CollectionChanged raised here
					// while the lock is held does not run the rebuild synchronously.
					_devices.Add(device);
				}
				else
				{
					Console.WriteLine($"ExplorerViewModel.AddPhysicalVm already got {existing.DeviceInfo.DeviceHandle}");
				}
			}
			Console.WriteLine("<- ExplorerViewModel.AddPhysicalVm");
		}

		/// <summary>
		/// A network session change may alter the red list, so the network split is recomputed.
		/// </summary>
		private void NetworkSessionInfoChanged(object sender, INetworkConnectionSessionInfo e)
		{
			Console.WriteLine($"ExplorerViewModel.NetworkSessionInfoChanged ->");
			NetworkInterfaces_CollectionChanged(this, null);
		}

		/// <summary>
		/// Attaches on first availability when the constructor did not attach already.
		/// </summary>
		private void Supervisors_AvailabilityChanged(object sender, EventArgs e)
		{
			Console.WriteLine($"ExplorerViewModel.Supervisors_AvailabilityChanged ->");
			AttachToSupervisor();
		}
		/// <summary>
		/// Recomputes the three network lists from the current interfaces and the network red list,
		/// then rebuilds the device lists so that newly added network wrappers receive their
		/// devices.
		/// </summary>
		private void NetworkInterfaces_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Console.WriteLine($"NetworkInterfaces_CollectionChanged ->");
			var networkInfo = _networkSessionInfoProvider.Fetch();
			var redHash = new HashSet<uint>(networkInfo.GetNetworkRedList());

			var nics = _networkInterfaces.NetworkInterfaces.ToList();
			var interfaceAddresses = nics.SelectMany(a => a.GetIPProperties().UnicastAddresses,
				(nic, address) => new { nic, address })
				.Where(a => a.address.Address.AddressFamily == AddressFamily.InterNetwork).ToList();
			// Splits the entries into not-red (false) and red (true). A missing key yields an
			// empty sequence, so an empty red list leaves the ignored list empty.
			var lookup = interfaceAddresses.ToLookup(a => redHash.Contains((uint)a.address.Address.Address));

			// Connectable networks disable the first command and enable the second; ignored
			// networks do the reverse.
			var connectableList = lookup[false].Select(a => new ConnectableNetworkViewModel(a.nic, a.address.Address, _cantExecuteCommand, _canExecuteCommand)).ToList();
			var ignoreList = lookup[true].Select(a => new ConnectableNetworkViewModel(a.nic, a.address.Address, _canExecuteCommand, _cantExecuteCommand)).ToList();

			SafeGuiInvoker.TryInvoke(() =>
			{
				Console.WriteLine($"Updating online {_onlineNetworks.Count} networks");
				// The same connectable list is wrapped once per list. UpdateTo keeps wrappers
				// already present that are equal under the comparer and discards the new copies,
				// so their devices and selection survive.
				UpdateTo(connectableList.Select(a => new ConnectableNetworkWithDevicesViewModel(a, _onlineFilterText, UpdateAllOnlineSelected, _eventAggregator)).ToList(), _onlineNetworks,
					_connectableNetworkWithDevicesVMComparer, OnlineDevicesChanged, UpdateSubscriptions);
				Console.WriteLine($"Updating available {_availableNetworks.Count} networks");
				UpdateTo(connectableList.Select(a => new ConnectableNetworkWithDevicesViewModel(a, _availableFilterText, UpdateAllAvailableSelected, _eventAggregator)).ToList(), _availableNetworks,
					_connectableNetworkWithDevicesVMComparer, AvailableDevicesChanged, UpdateSubscriptions);
				Console.WriteLine($"Updating ignored networks");
				UpdateTo(ignoreList, _ignoredNetworks,
					_connectableNetworkVMComparer, IgnoredDevicesChanged, UpdateSubscriptions);

			}, true
			);

			// Started without awaiting.
			UpdateAmpLists();
			Console.WriteLine($"NetworkInterfaces_CollectionChanged <-");
		}

		private void UpdateAllAvailableSelected(bool selectionState)
		{
			// The argument is ignored. The result is true only if there is at least one available
			// network and every one reports all selected, so an empty list gives false.
			AllAvailableSelected = _availableNetworks.Any() && _availableNetworks.All(a => a.AreAllSelected());
		}

		private void UpdateAllOnlineSelected(bool selectState)
		{
			// Same rule as for the available list: at least one online network, and each one fully
			// selected.
			AllOnlineSelected = _onlineNetworks.Any() && _onlineNetworks.All(a => a.AreAllSelected());
		}

		private void UpdateAllIgnoreSelected(bool newSelecttionState)
		{
			// A deselection forces false at once. A selection gives true only if every ignored
			// network and device is selected, which is also true when both lists are empty.
			AllIgnoredSelected = newSelecttionState && _ignoredNetworks.All(n => n.IsSelected) && _ignoredDevices.All(a => a.IsSelected);
		}

		/// <summary>
		/// Diffs instead of replacing. With a collection {A,B} and a new list {B',C} where B'
		/// equals B, A is removed, C is added and the existing B stays. Except also collapses
		/// duplicates. The lock is on the same collection object that UpdateAmpListsTask locks
		/// before iterating.
		/// </summary>
		private void UpdateTo<T>(List<T> networks, ObservableCollection<T> collection, IEqualityComparer<T> comparer,
			NotifyCollectionChangedEventHandler notificationHandler, Action<List<T>, List<T>, NotifyCollectionChangedEventHandler> subscriber)
		{
			lock (collection)
			{
				var removeNetworks = collection.Except(networks, comparer).ToList();
				var addNetworks = networks.Except(collection, comparer).ToList();
				Console.WriteLine($"ExplorerViewModel.UpdateTo removing {removeNetworks.Count}: {string.Join(",", removeNetworks)}");
				removeNetworks.ForEach(a => collection.Remove(a));
				Console.WriteLine($"ExplorerViewModel.UpdateTo adding {addNetworks.Count}: {string.Join(",", addNetworks)}");
				collection.AddRange(addNetworks);
				// Only the removed and added items change subscriptions, so kept items keep their
				// single handler.
				subscriber(removeNetworks, addNetworks, notificationHandler);
			}
		}

		/// <summary>
		/// Moves the header handler from removed networks' device collections to added ones, so
		/// device changes inside a network refresh its list's header.
		/// </summary>
		private void UpdateSubscriptions(List<ConnectableNetworkWithDevicesViewModel> toRemove, List<ConnectableNetworkWithDevicesViewModel> toAdd,
			NotifyCollectionChangedEventHandler subscriber)
		{
			toRemove.ForEach(a => a.Devices.CollectionChanged -= subscriber);
			toAdd.ForEach(a => a.Devices.CollectionChanged += subscriber);
		}

		/// <summary>
		/// Overload resolution picks this one for the ignored-network list. It leaves every
		/// subscription as it is.
		/// </summary>
		private void UpdateSubscriptions(List<ConnectableNetworkViewModel> toRemove, List<ConnectableNetworkViewModel> toAdd,
			NotifyCollectionChangedEventHandler subscriber)
		{
		}

		private void OnlineDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(OnlineNetworksHeader));
		}

		private void AvailableDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(AvailableNetworksHeader));
		}

		private void IgnoredDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(IgnoredNetworksHeader));
		}

		/// <summary>
		/// Fetches the current network session on each call rather than caching it. Called from
		/// pool threads by the command handlers.
		/// </summary>
		private void AddNetworksToRedList(uint[] addresses)
		{
			var info = _networkSessionInfoProvider.Fetch();
			info.AddNetworksToRedList(addresses);
		}

		private void RemoveNetworksFromRedList(uint[] addresses)
		{
			var info = _networkSessionInfoProvider.Fetch();
			info.RemoveNetworksFromRedList(addresses);
		}

		/// <summary>
		/// Buckets for classifying discovered devices in UpdateAmpListsTask.
		/// </summary>
		enum ConnectionChoice
		{
			Green,
			Red,
			Amber
		}
		private void SessionInfo_SessionChanged(object sender, IDeviceConnectionSessionInfo e)
		{
			Console.WriteLine($"ExplorerViewModel.SessionInfo_SessionChanged ->");
			UpdateAmpLists();
			Console.WriteLine($"SessionInfo_SessionChanged <-");
		}

		/// <summary>
		/// Runs the rebuild on the pool, ignores cancellation and logs any other exception. Callers
		/// in this class never await the returned task, so this is where failures are caught.
		/// </summary>
		private Task UpdateAmpLists()
		{
			return Task.Run(async () =>
			{
				// The lock guards only the assignment of _updateTask; the task itself runs outside
				// it.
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
					// cancelled normally, do nothing
				}
				catch (Exception e)
				{
					Console.WriteLine("ExplorerViewModel.UpdateAmpLists: Caught error " + e.Message + ".");
				}
			});
		}

		private static readonly ConnectableNetworkVMComparer _connectableNetworkVMComparer = new ConnectableNetworkVMComparer();
		private static readonly ConnectableNetworkWithDevicesVMComparer _connectableNetworkWithDevicesVMComparer = new ConnectableNetworkWithDevicesVMComparer();
		/// <summary>
		/// Takes copies of the discovered and attached devices, classifies each discovered device
		/// against one session snapshot, and hands the results to the online networks, the
		/// available networks and the ignored-device list.
		/// </summary>
		private void UpdateAmpListsTask()
		{
			Console.WriteLine($"ExplorerViewModel.UpdateAmpListsTask ->");

			var discoveredDevicesCopy = _availableDevicesSupervisor.DiscoveredDevicesCopy();
			Dictionary<uint, IDevice> attachedDevicesCopy;
			lock (_devices)
			{
				// ToDictionary throws on a repeated key, which AddPhysicalVm's handle check
				// prevents.
				attachedDevicesCopy = _devices.ToDictionary(a => a.DeviceInfo.DeviceHandle, a => a);
			}
			Console.WriteLine($"UpdateAmpListsTask discoveredDevicesCopy ({discoveredDevicesCopy.Count}): {string.Join(",", discoveredDevicesCopy.Select(a => a.DeviceHandle.ToString("x")))}");
			// A single snapshot means all three lists reflect the same session state.
			var connectionSnapshotInfo = _connectionSessionInfo.GetSnapshot();
			var greenHash = new HashSet<uint>(connectionSnapshotInfo.GreenList);
			var amberHash = new HashSet<uint>(connectionSnapshotInfo.AmberList);
			var redHash = new HashSet<uint>(connectionSnapshotInfo.RedList);
			var mode = connectionSnapshotInfo.ConnectionMode;
			// Precedence is green, then red, then amber, then the default mode. A handle on both
			// the green and red lists counts as green. A handle on no list is green under
			// Inclusive and amber otherwise.
			var lookup = discoveredDevicesCopy.ToLookup(a => greenHash.Contains(a.DeviceHandle) ? ConnectionChoice.Green : redHash.Contains(a.DeviceHandle) ? ConnectionChoice.Red : amberHash.Contains(a.DeviceHandle) ? ConnectionChoice.Amber : mode == DefaultConnectionMode.Inclusive ? ConnectionChoice.Green : ConnectionChoice.Amber);
			var greenList = lookup[ConnectionChoice.Green].Select(a =>
			{
				// A green device that is also attached gets a ConnectedDeviceViewModel over the
				// attached device. A device that is only discovered gets a
				// DiscoveredDeviceViewModel stamped as seen now.
				if (attachedDevicesCopy.TryGetValue(a.DeviceHandle, out var device))
				{
					return new ConnectedDeviceViewModel(device, a, _cantExecuteCommand, _canExecuteCommand, _canExecuteCommand, UpdateAllOnlineSelected);
				}
				else
				{
					var vm = new DiscoveredDeviceViewModel(a, _cantExecuteCommand, _canExecuteCommand, _canExecuteCommand, UpdateAllOnlineSelected);
					vm.UpdateLastSeenTime(DateTime.UtcNow);
					return vm;
				}
			})
				.ToList();
			// Each list disables a different command slot: the first for green, the second for
			// amber, the third for red. Each list's callback updates that list's select-all flag.
			var amberList = lookup[ConnectionChoice.Amber].Select(a => new DiscoveredDeviceViewModel(a, _canExecuteCommand, _cantExecuteCommand, _canExecuteCommand, UpdateAllAvailableSelected))
				.ToList();
			var redList = lookup[ConnectionChoice.Red].Select(a => new DiscoveredDeviceViewModel(a, _canExecuteCommand, _canExecuteCommand, _cantExecuteCommand, UpdateAllIgnoreSelected))
				.ToList();

			var ct = _cts.Token;
			Console.WriteLine($"Adding {greenList.Count} devices from green list to _onlineNetworks");
			lock (_onlineNetworks)
			{
				// Every online network receives the whole green list on its own pool task with the
				// shared token. The ToList copy means the lock is held only while the tasks are
				// scheduled.
				_onlineNetworks.ToList().ForEach(_ => Task.Run(() => _.UpdateDeviceList(greenList, "green", ct), ct));
			}
			Console.WriteLine($"Adding {amberList.Count} devices from amber list to _availableNetworks");
			lock (_availableNetworks)
			{
				_availableNetworks.ToList().ForEach(_ => Task.Run(() => _.UpdateDeviceList(amberList, "amber", ct), ct));
			}

			// Ignored devices are replaced wholesale on the GUI thread, so the old instances are
			// dropped along with their selection.
			SafeGuiInvoker.TryInvoke(() =>
			{
				_ignoredDevices.Clear();
				_ignoredDevices.AddRange(redList);
			}, true);
			Console.WriteLine("ExplorerViewModel.UpdateAmpListsTask <-");
		}

		public void Dispose()
		{
			// Cancelling first stops per-network update tasks that have not started and signals
			// running ones through their token. The physical supervisor's handlers are then
			// removed.
			_cts.Cancel();
			_cts.Dispose();
			var supervisor = _attachedDevicesSupervisors.Physical;

			supervisor.NewDeviceFound -= PhysicalSupervisor_NewDeviceFound;
			supervisor.NewFallbackDeviceFound -= PhysicalSupervisor_NewFallbackDeviceFound;
			supervisor.TerminateDevice -= PhysicalSupervisor_TerminateDevice;
		}

		public ICommand Connect => _connectCommand;
		public ICommand Disconnect => _disconnectCommand;
		public ICommand Ignore => _ignoreCommand;
		/// <summary>
		/// The setters write through to the shared CollectionFilter and notify only on a real
		/// change. The filter's own PropertyChanged refreshes the views.
		/// </summary>
		public string OnlineFilterText
		{
			get => _onlineFilterText.Text;
			set
			{
				if (value != _onlineFilterText.Text)
				{
					_onlineFilterText.Text = value;
					RaisePropertyChanged(nameof(OnlineFilterText));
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
					RaisePropertyChanged(nameof(AvailableFilterText));
				}
			}
		}
		public string IgnoredFilterText
		{
			get => _ignoredFilterText.Text;
			set
			{
				if (value != _ignoredFilterText.Text)
				{
					_ignoredFilterText.Text = value;
					RaisePropertyChanged(nameof(IgnoredFilterText));
				}
			}
		}

		public ICommand SelectAllOnlineCommand => _selectAllOnline;
		public bool AllOnlineSelected 
		{
			get => _allOnlineSelected; 
			set => SetProperty(ref _allOnlineSelected, value); 
		}
		public ICommand SelectAllAvailableCommand => _selectAllAvailable;
		public bool AllAvailableSelected 
		{ 
			get => _allAvailableSelected; 
			set => SetProperty(ref _allAvailableSelected, value); 
		}
		public ICommand SelectAllIgnoredCommand => _selectAllIgnored;
		public bool AllIgnoredSelected 
		{
			get => _allIgnoredSelected; 
			set => SetProperty(ref _allIgnoredSelected, value); 
		}

		/// <summary>
		/// Online networks with 3 and 2 devices show "ONLINE 5". The ignored header adds the device
		/// count to the network count.
		/// </summary>
		public string OnlineNetworksHeader { get => $"ONLINE {_onlineNetworks.Select(a => a.DeviceCount).Sum()}"; }
		public string AvailableNetworksHeader { get => $"AVAILABLE {_availableNetworks.Select(a => a.DeviceCount).Sum()}"; }
		public string IgnoredNetworksHeader { get => $"IGNORED {_ignoredDevices.Count + _ignoredNetworks.Count}"; }

		public void DragEnter(IDropInfo dropInfo)
		{
			// Only ToggleSelectedViewModel payloads get the Move effect. Any other data leaves
			// Effects as it is.
			if (dropInfo.Data is ToggleSelectedViewModel)
			{
				dropInfo.Effects = DragDropEffects.Move;
			}
		}

		public void DragOver(IDropInfo dropInfo)
		{
			if (dropInfo.Data is ToggleSelectedViewModel)
			{
				dropInfo.Effects = DragDropEffects.Move;
				dropInfo.Data = dropInfo.Data;
			}
		}

		public void DragLeave(IDropInfo dropInfo)
		{

		}

		public void Drop(IDropInfo dropInfo)
		{
			// Routes by the target's zone id. The handlers act on the current selections rather
			// than on the dropped item, and any other zone does nothing.
			var dropZone = DropZone.GetZoneId(dropInfo.VisualTarget);
			if (dropZone == "OnlineNetworks")
			{
				ConnectHandler();
			}
			else if (dropZone == "AvailableNetworks")
			{
				DisconnectHandler();
			}
			else if (dropZone == "IgnoredNetworks")
			{
				IgnoreHandler();
			}
		}
	}
}
