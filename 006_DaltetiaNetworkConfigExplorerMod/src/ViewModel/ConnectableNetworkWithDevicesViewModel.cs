/*
 * Keeps the device list shown under one connectable network and turns each discovery snapshot into
 * adds, removes and in-place updates. UpdateDeviceList builds a map of the incoming devices, keyed
 * by handle, off the GUI thread. It then merges that map into an observable collection inside the
 * GUI invoker, and the UI sees that collection through a filtered view sorted by IP. Each newly
 * added device, unless the network is the unknown-adapter bucket, gets a background connectivity
 * diagnosis; its result is interpreted against the current adapters and posted back through the
 * same invoker. Network selection is pushed down to every device, and network-level properties are
 * read straight from the wrapped ConnectableNetworkViewModel.
 */
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.NetworkConfig.Explorer.Module.Comparers;
using Daltetia.NetworkConfig.Explorer.Module.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
    internal sealed class ConnectableNetworkWithDevicesViewModel
        : ToggleSelectedViewModel
    {
        /// <summary>
        /// Backing list for Devices. It is changed only inside actions passed to _invokeOnGui, so
        /// the view bound to it sees changes on the GUI side.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<DiscoveredDeviceViewModel> _devices;
        private readonly ConnectableNetworkViewModel _connectableNetworkVm;
        private readonly CollectionFilter _collectionFilter;
        private readonly Action<bool> _updateAllSelected;
        private readonly IEventAggregator _eventAggregator;
        private readonly bool _probeTcp;
        private readonly Func<IReadOnlyList<LocalNetworkAdapter>> _adapters;
        private readonly Func<Action, Task> _invokeOnGui;
        private readonly Func<DiscoveredDeviceViewModel, CancellationToken, Task<DiscoveryTcpDiagnostics.ConnectivityDiagnosis>> _diagnose;
        private NetworkIssue _adapterWarning;
        private readonly CollectionViewSource _devicesViewSrc;
        private static readonly IEqualityComparer<DiscoveredDeviceViewModel> _deviceComparer = new DiscoveredDeviceViewModelComparer();

        /// <summary>
        /// probeTcp adds a TCP connection to each new device's diagnosis; adapters is read when a
        /// diagnosis finishes. invokeOnGui and diagnose default to the GUI dispatcher and
        /// DiscoveryTcpDiagnostics.
        /// </summary>
        internal ConnectableNetworkWithDevicesViewModel(
            ConnectableNetworkViewModel connectableNetworkVm,
            CollectionFilter collectionFilter,
            Action<bool> updateAllSelected,
            IEventAggregator eventAggregator,
            bool probeTcp,
            Func<IReadOnlyList<LocalNetworkAdapter>> adapters,
            Func<Action, Task> invokeOnGui = null,
            Func<DiscoveredDeviceViewModel, CancellationToken, Task<DiscoveryTcpDiagnostics.ConnectivityDiagnosis>> diagnose = null)
        {
            _devices = new System.Collections.ObjectModel.ObservableCollection<DiscoveredDeviceViewModel>();
            _connectableNetworkVm = connectableNetworkVm;
            _collectionFilter = collectionFilter;
            _updateAllSelected = updateAllSelected;
            _eventAggregator = eventAggregator;
            _probeTcp = probeTcp;
            _adapters = adapters;
            // When no invoker is passed, work is queued through SafeGuiInvoker.InvokeAsync, and
            // UpdateDeviceList returns that task.
            _invokeOnGui = invokeOnGui ?? (action => SafeGuiInvoker.InvokeAsync(action));
            _diagnose = diagnose ?? Diagnose;

            // The view wraps _devices, so adds and removes appear in the UI without copying the
            // list.
            _devicesViewSrc = new CollectionViewSource { Source = _devices };
            Devices = _devicesViewSrc.View;
            Devices.Filter = FilterDevices;
            Devices.SortDescriptions.Add(new SortDescription(nameof(DiscoveredDeviceViewModel.LocalIpAddressLong), ListSortDirection.Ascending));

            collectionFilter.PropertyChanged += CollectionFilter_PropertyChanged;
            // The class handles its own notifications: selection changes go down to the devices,
            // and HasDevices changes go up through _updateAllSelected.
            PropertyChanged += ConnectableNetworkWithDevicesViewModel_PropertyChanged;
        }

        public bool HasDevices
        {
            get
            {
                // This is computed on each read, so UpdateDeviceList raises its change
                // notification by hand.
                return _devices.Any();
            }
        }

        private void ConnectableNetworkWithDevicesViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsSelected))
            {
                SetDeviceSelection(IsSelected);
            }
            else if (e.PropertyName == nameof(HasDevices))
            {
                // The flag passed is always true, whatever the new device count is.
                _updateAllSelected(true);
            }
        }

        private void CollectionFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to Text re-runs FilterDevices over the whole view.
            if( e.PropertyName == nameof( _collectionFilter.Text ) ) {
                Devices.Refresh();
            }
        }

        private bool FilterDevices(object obj)
        {
            if (obj is DiscoveredDeviceViewModel viewModel)
            {
                // A null filter becomes the empty string, and Contains("") is true, so every
                // device passes. The match is case-insensitive and checks name, then model, then
                // IP; for example "192.168" matches by address alone.
                string filterText = _collectionFilter.Text?.ToLower()
                    ?? string.Empty;

                if (viewModel.DeviceName.ToLower().Contains(filterText))
                {
                    return true;
                }

                if (viewModel.OemModelName.ToLower().Contains(filterText))
                {
                    return true;
                }
                
                return viewModel.DeviceInfo.LocalIpAddress.ToString().ToLower().Contains(filterText);
            }

            // Items that are not device view models are always hidden.
            return false;
        }

        internal Task UpdateDeviceList(
            IEnumerable<DiscoveredDeviceViewModel> incomingDevices,
            NetworkIssue adapterWarning,
            string listType,
            CancellationToken ct)
        {
            // Entries that share a DeviceHandle collapse to the first one, so a snapshot listing
            // handle H twice yields one device.
            var incomingNicDevices = incomingDevices
                .GroupBy( a => a.DeviceHandle )
                .ToDictionary( a => a.Key, a => a.First() );

            // All collection changes happen inside this action, so the caller can await the
            // returned task to know the merge is done.
            return _invokeOnGui( () =>
            {
                // The adapter warning is refreshed even when the device membership does not
                // change.
                SetAdapterWarning( adapterWarning );

                // Find devices to remove and update existing ones
                var devicesToRemove = new List<DiscoveredDeviceViewModel>();
                // Removals are only collected here, because removing from _devices while
                // enumerating it would throw.
                foreach(var existingDevice in _devices)
                {
                    if (incomingNicDevices.TryGetValue(existingDevice.DeviceHandle, out var incomingDevice))
                    {
                        // Device exists, update it
                        existingDevice.UpdateLastSeenTime(incomingDevice.LastSeenNullable);
                        // Refresh the device's observed source and connected-via-adapter mapping
                        existingDevice.ObservedSource = incomingDevice.ObservedSource;
                        existingDevice.ConnectedViaAdapterName = incomingDevice.ConnectedViaAdapterName;
                        existingDevice.SetNetworkIssue(incomingDevice.NetworkIssue);
                        // Remove from incoming dictionary as it's already processed
                        incomingNicDevices.Remove(existingDevice.DeviceHandle);
                    }
                    else
                    {
                        // Device not found in new discovery, mark for removal
                        devicesToRemove.Add( existingDevice );
                    }
                }

                // Devices remaining in incomingNicDevices are new and need to be added
                var devicesToAdd = incomingNicDevices.Values.ToList();

                // Logging and the HasDevices/DeviceCount notifications fire only when membership
                // changes; in-place updates of existing devices raise neither.
                if (devicesToAdd.Any() || devicesToRemove.Any())
                {
                    Console.WriteLine($"ConnectableNetworkWithDevicesViewModel.UpdateDeviceList {listType} Removing {devicesToRemove.Count} [{string.Join(" | ", devicesToRemove.Select(LogDeviceVm))}] from {Name} {Address}");
                    devicesToRemove.ForEach(a =>  _devices.Remove(a));

                    Console.WriteLine($"ConnectableNetworkWithDevicesViewModel.UpdateDeviceList {listType} Adding {devicesToAdd.Count} [{string.Join(" | ", devicesToAdd.Select(LogDeviceVm))}] to {Name} {Address}");
                    // Each new device gets the caller's token, which can cancel its diagnosis.
                    devicesToAdd.ForEach(d => AddDevice( d, ct));

                    // After adding devices, re-evaluate HasDevices and DeviceCount
                    RaisePropertyChanged(nameof(HasDevices));
                    // Raising HasDevices first triggers _updateAllSelected(true) through the
                    // handler registered in the constructor.
                    RaisePropertyChanged(nameof(DeviceCount));
                }
            } );
        }

        private void SetAdapterWarning(NetworkIssue warning)
        {
            // Change is detected by Details alone, so a new warning with the same Details but a
            // different Summary is not stored.
            if (warning?.Details == _adapterWarning?.Details) return;

            _adapterWarning = warning;
            RaisePropertyChanged(nameof(HasAdapterWarning));
            RaisePropertyChanged(nameof(AdapterWarning));
            RaisePropertyChanged(nameof(AdapterWarningDetails));
        }

        /// <summary>
        /// The diagnosis runs from the network's own address to the device IP, with a 10-second
        /// timeout and a port derived from the device's port.
        /// </summary>
        private Task<DiscoveryTcpDiagnostics.ConnectivityDiagnosis> Diagnose(
            DiscoveredDeviceViewModel device, CancellationToken ct) =>
            DiscoveryTcpDiagnostics.DiagnoseAsync(
                device.DeviceInfo.LocalIpAddress,
                _connectableNetworkVm.Address,
                TimeSpan.FromSeconds(10),
                _eventAggregator,
                DiscoveryTcpDiagnostics.ProbePortFor(device.DeviceInfo.Port),
                ct,
                probeTcp: _probeTcp);

        private void AddDevice(
            DiscoveredDeviceViewModel device,
            CancellationToken ct)
        {
            // Add immediately, while the diagnostic worker
            // does its work in the background.
            _devices.Add(device);

            // Unknown-adapter bucket: the source is unclassified, so probing
            // would produce misleading results. Leave the device as it is; the
            // adapter warning already explains the situation.
            if (IsUnknownAdapter)
                return;

            // Because the token is passed to Task.Run, a token already cancelled before the task
            // starts means the delegate never runs and the device gets no diagnosis state.
            _ = Task.Run(() =>
            {
                var ipTask = _diagnose(device, ct);

                // The continuation is not awaited. It branches on the final status, so exactly one
                // of the three outcomes below is handled per device.
                ipTask.ContinueWith(t =>
                    {
                        if (t.Status == TaskStatus.RanToCompletion)
                        {
                            // The adapter list is read at completion time, so the interpretation
                            // uses the adapters as they are then, not as they were when the device
                            // was added.
                            var diagnosis = NetworkIssues.Interpret(
                                t.Result,
                                device.ObservedSource,
                                Name,
                                _adapters(),
                                device.ConnectedViaAdapterName);
                            _invokeOnGui(() => device.SetConnectivityState(diagnosis));

                        }
                        else if (t.Status == TaskStatus.Canceled)
                        {
                            // A cancelled check still gets a concrete diagnosis, so the device
                            // shows it was cancelled instead of staying in its earlier state.
                            var cancelledDiagnosis = new DiscoveryTcpDiagnostics.ConnectivityDiagnosis
                            {
                                Kind = DiscoveryTcpDiagnostics.ConnectivityDiagnosisKind.OperationCancelled,
                                Summary = "Connectivity check was cancelled",
                                Details = "The connectivity diagnosis was cancelled before completion.",
                            };
                            _invokeOnGui(() => device.SetConnectivityState(cancelledDiagnosis));
                        }
                        else if (t.Status == TaskStatus.Faulted)
                        {
                            // A faulted diagnosis is only published as an exception event; the
                            // device's connectivity state is left unchanged.
                            _eventAggregator.GetEvent<InsertExceptionEvent>()
                                .Publish(new LogExceptionInfo
                                {
                                    Exception = t.Exception,
                                    Details = $"Connectivity diagnosis failed for {device.DeviceInfo.LocalIpAddress}",
                                    Title = "ConnectableNetworkWithDevicesViewModel Connectivity diagnosis failed",
                                });
                        }
                    });
            },
            ct);
        }

        private static string LogDeviceVm(DiscoveredDeviceViewModel a)
        {
            // Log label of name plus handle, used in the add/remove messages.
            return a.DeviceName + ' ' + a.DeviceHandle.ToString();
        }

        /// <summary>
        /// Sets every device, with no check on its state.
        /// </summary>
        internal void SetDeviceSelection(bool allOnlineSelected)
        {
            foreach (var v in _devices)
            {
                v.IsSelected = allOnlineSelected;
            }
        }

        internal void UpdateLastSeenTime(IDeviceDiscoveredInfo e)
        {
            var observed = e.GetObservedNetwork();
            // A device matches when it has the same handle and either holds this exact info object
            // or was seen through the same adapter.
            var devicesToUpdate = _devices
                .Where(d => d.DeviceHandle == e.DeviceHandle
                            && (ReferenceEquals(d.DeviceInfo, e) || SameAdapter(d.DeviceInfo.GetObservedNetwork(), observed)))
                .ToList();

            devicesToUpdate.ForEach(d => d.UpdateLastSeenTime(e.LastSeen));
        }

        private static bool SameAdapter(ObservedNetwork a, ObservedNetwork b)
            => a.IsKnown ? b.Contains(a.NicAddress) : !b.IsKnown;

        internal IEnumerable<DiscoveredDeviceViewModel> GetSelectedDevices()
        {
            // Returns a snapshot list, so later changes to _devices do not affect it.
            return _devices.Where(device => device.IsSelected).ToList();
        }

        internal bool AreAllSelected()
        {
            // All returns true on an empty list, so a network with no devices counts as fully
            // selected.
            return _devices.All(a => a.IsSelected);
        }

        public ICollectionView Devices { get; }
        public string Name => _connectableNetworkVm.Name;
        public IPAddress Address => _connectableNetworkVm.Address;
        public LocalNetworkAdapter Adapter => _connectableNetworkVm.Adapter;
        public LocalIpv4Network Network => _connectableNetworkVm.Network;
        public string AddressText => _connectableNetworkVm.AddressText;
        public bool IsUnknownAdapter => _connectableNetworkVm.IsUnknownAdapter;
        public bool HasAdapterWarning => _adapterWarning != null;
        public string AdapterWarning => _adapterWarning?.Summary;
        public string AdapterWarningDetails => _adapterWarning?.Details;
        /// <summary>
        /// IPAddress.Address is defined only for IPv4; reading it for an IPv6 address throws.
        /// </summary>
        public long AddressLong => Address.Address;
        /// <summary>
        /// This is evaluated on each read from the command's CanExecute; nothing here raises a
        /// change notification for it.
        /// </summary>
        public bool ConnectEnabled => _connectableNetworkVm.Connect.CanExecute(null);
        public bool IgnoreEnabled => _connectableNetworkVm.Ignore.CanExecute(null);
        public ICommand Connect => _connectableNetworkVm.Connect;
        public ICommand Ignore => _connectableNetworkVm.Ignore;
        public int DeviceCount => _devices.Count;
    }
}
