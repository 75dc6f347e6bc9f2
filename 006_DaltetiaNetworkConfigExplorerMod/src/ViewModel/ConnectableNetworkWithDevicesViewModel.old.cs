/*
 * Wraps a ConnectableNetworkViewModel with a filtered, sorted list of the discovered devices that
 * sit on that network. UpdateDeviceList first checks every incoming device against the network
 * address concurrently. Then, on the GUI thread, it refreshes the last-seen times of devices
 * already listed, removes those no longer reported and adds new ones. Each added device gets a
 * background TCP connectivity diagnosis whose result is written back to that device. Selecting the
 * row selects or clears all its devices, and changes to the shared filter text refresh the view.
 * Name, address and commands are passed through from the wrapped row.
 */
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.NetworkConfig.Explorer.Module.Comparers;
using Daltetia.NetworkConfig.Explorer.Module.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
    sealed class ConnectableNetworkWithDevicesViewModel : ToggleSelectedViewModel
    {
        private readonly ConnectableNetworkViewModel _connectableNetworkVm;
        private readonly CollectionFilter _collectionFilter;
        private readonly Action<bool> _updateAllSelected;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Owns the view that Devices exposes; the filter and sort set in the constructor apply to
        /// that view, not to _devices itself.
        /// </summary>
        private readonly CollectionViewSource _devicesViewSrc;

        public ICollectionView Devices { get; }
        public bool HasDevices => _devices.Any();

        static readonly IEqualityComparer<DiscoveredDeviceViewModel> _deviceComparer = new DiscoveredDeviceViewModelComparer();
        private readonly ObservableCollection<DiscoveredDeviceViewModel> _devices = new ObservableCollection<DiscoveredDeviceViewModel>();

        public ConnectableNetworkWithDevicesViewModel(
            ConnectableNetworkViewModel connectableNetworkVm,
            CollectionFilter collectionFilter,
            Action<bool> updateAllSelected,
            IEventAggregator eventAggregator
            )
        {
            _connectableNetworkVm = connectableNetworkVm;
            _collectionFilter = collectionFilter;
            _updateAllSelected = updateAllSelected;
            _eventAggregator = eventAggregator;

            _devicesViewSrc = new CollectionViewSource
            {
                Source = _devices
            };
            Devices = _devicesViewSrc.View;
            Devices.Filter = FilterDevices;

            // Orders devices by the numeric IPAddress.Address value of their local IP, ascending.
            Devices.SortDescriptions.Add(new SortDescription(nameof(DiscoveredDeviceViewModel.LocalIpAddressLong), ListSortDirection.Ascending));

            collectionFilter.PropertyChanged += CollectionFilter_PropertyChanged;
            this.PropertyChanged += ConnectableNetworkWithDevicesViewModel_PropertyChanged;
        }

        private void ConnectableNetworkWithDevicesViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Selecting or clearing the network row pushes the same state to every device; a
            // HasDevices change asks the owner to recompute its all-selected state.
            if (e.PropertyName == nameof(IsSelected))
            {
                SetDeviceSelection(IsSelected);
            }
            else if (e.PropertyName == nameof(HasDevices))
            {
                _updateAllSelected(true);
            }
        }

        private void CollectionFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CollectionFilter.Text))
            {
                // Only a change of the filter text re-runs FilterDevices over the list.
                Devices.Refresh();
            }
        }

        private bool FilterDevices(object obj)
        {
            if (obj is DiscoveredDeviceViewModel a)
            {
                // Case-insensitive substring match on name, model or IP text. A null or empty
                // filter matches everything because Contains("") is true; for example, "192.168"
                // keeps a device at 192.168.1.20.
                var filterText = _collectionFilter.Text?.ToLower() ?? string.Empty;
                return a.DeviceName.ToLower().Contains(filterText) || a.OemModelName.ToLower().Contains(filterText) || a.DeviceInfo.LocalIpAddress.ToString().ToLower().Contains(filterText);
            }
            // Items that are not device rows are hidden.
            return false;
        }

        internal async Task UpdateDeviceList(IEnumerable<DiscoveredDeviceViewModel> incomingDevices, string listType, CancellationToken ct)
        {
            // Starts every IsOnNetwork check before awaiting, so the checks run concurrently; if
            // any of them faults, WhenAll throws and the list is left untouched.
            var incomingNicDevicesTasks = incomingDevices
                .Select(a => new { Device = a, IsOnNetworkTask = a.IsOnNetwork(_connectableNetworkVm.Address, ct) })
                .ToList();
            await Task.WhenAll(incomingNicDevicesTasks.Select(a => a.IsOnNetworkTask));
            var incomingNicDevices = incomingNicDevicesTasks
                .Where(a => a.IsOnNetworkTask.Result == true)
                .ToDictionary(a => a.Device.DeviceHandle, a => a.Device);

            // With no device on this network, the else branch clears the list instead of
            // reconciling.
            if (incomingNicDevices.Any())
            {
                SafeGuiInvoker.InvokeAsync(() =>
                {
                    var removeDevVms = new HashSet<DiscoveredDeviceViewModel>();
                    foreach (var existingDeviceVm in _devices)
                    {
                        removeDevVms.Remove(existingDeviceVm);
                        // Matched entries are removed from the dictionary, so whatever is left
                        // after the loop is the set of new devices.
                        if (incomingNicDevices.TryGetValue(existingDeviceVm.DeviceHandle, out var newDeviceVm))
                        {
                            existingDeviceVm.UpdateLastSeenTime(newDeviceVm.LastSeenNullable);
                            incomingNicDevices.Remove(existingDeviceVm.DeviceHandle);
                        }
                        else
                        {
                            // Removals are collected and applied after the loop, because an
                            // ObservableCollection cannot be changed while it is being enumerated.
                            removeDevVms.Add(existingDeviceVm);
                        }
                    }

                    var newDevVms = incomingNicDevices.Values.ToList();
                    // Logs and notifies only when something actually changed; an update that only
                    // refreshes last-seen times stays silent.
                    if (newDevVms.Any() || removeDevVms.Any())
                    {
                        Console.WriteLine($"ConnectableNetworkWithDevicesViewModel.UpdateDeviceList {listType} Removing {removeDevVms.Count} [{string.Join(" | ", removeDevVms.Select(LogDeviceVm))}] from {_connectableNetworkVm.Address}");
                        removeDevVms.ToList().ForEach(a => _devices.Remove(a));
                        Console.WriteLine($"ConnectableNetworkWithDevicesViewModel.UpdateDeviceList {listType} Adding {newDevVms.Count} [{string.Join(" | ", newDevVms.Select(LogDeviceVm))}] to {_connectableNetworkVm.Address}");
                        newDevVms.ForEach(d => AddDevice(d, ct));
                        // HasDevices is raised in a later GUI dispatch, after the removals and
                        // additions have been applied.
                        SafeGuiInvoker.InvokeAsync(() =>
                        {
                            RaisePropertyChanged(nameof(HasDevices));
                        });
                    }
                });
            }
            else
            {
                SafeGuiInvoker.InvokeAsync(() =>
                {
                    // Clears only a non-empty list, so repeated empty updates raise no HasDevices
                    // change.
                    if (_devices.Any())
                    {
                        _devices.Clear();
                        Console.WriteLine($"ConnectableNetworkWithDevicesViewModel.UpdateDeviceList {listType} Clearing {_connectableNetworkVm.Address}");
                        RaisePropertyChanged(nameof(HasDevices));
                    }
                });
            }
        }

        /// <summary>
        /// Adds the row first, so it appears at once, then runs the connectivity diagnosis off the
        /// GUI thread with a 10-second timeout. The result is posted back through SafeGuiInvoker
        /// because the device's properties are bound to the UI.
        /// </summary>
        private void AddDevice(DiscoveredDeviceViewModel device, CancellationToken ct)
        {
            _devices.Add(device);
            // Passing ct means a token that is already cancelled stops the lambda from starting,
            // and then the device never gets a diagnosis.
            Task.Run(() =>
            {
                var diagnoseTask = DiscoveryTcpDiagnostics.DiagnoseAsync(device.DeviceInfo.LocalIpAddress, _connectableNetworkVm.Address, TimeSpan.FromSeconds(10), _eventAggregator, 21, ct);
                diagnoseTask.ContinueWith(t =>
                {
                    // A completed diagnosis is stored as is; a cancelled one is replaced by a
                    // synthetic OperationCancelled diagnosis; a faulted one is only published as
                    // an exception event and leaves the device's state unchanged.
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        SafeGuiInvoker.InvokeAsync(() => device.SetConnectivityState(t.Result));
                    }
                    else if (t.Status == TaskStatus.Canceled)
                    {
                        // Handle cancellation - don't log, but update device state to indicate cancellation
                        var cancelledDiagnosis = new DiscoveryTcpDiagnostics.ConnectivityDiagnosis
                        {
                            Kind = DiscoveryTcpDiagnostics.ConnectivityDiagnosisKind.OperationCancelled,
                            Summary = "Connectivity check was cancelled",
                            Details = "The connectivity diagnosis was cancelled before completion."
                        };
                        SafeGuiInvoker.InvokeAsync(() => device.SetConnectivityState(cancelledDiagnosis));
                    }
                    else if (t.Status == TaskStatus.Faulted)
                    {
                        // Only log actual exceptions, not cancellations
                        _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                        {
                            Exception = t.Exception,
                            Details = $"Connectivity diagnosis failed for {device.DeviceInfo.LocalIpAddress}",
                            Title = "ConnectableNetworkWithDevicesViewModel Connectivity diagnosis failed"
                        });
                    }
                });
            }, ct);
        }

        private static string LogDeviceVm(DiscoveredDeviceViewModel a) => (a.DeviceName + " " + a.DeviceHandle.ToString());

        internal void SetDeviceSelection(bool allOnlineSelected)
        {
            foreach (var device in _devices)
            {
                device.IsSelected = allOnlineSelected;
            }
        }

        internal void UpdateLastSeenTime(Daltetia.IO.IDeviceDiscoveredInfo e)
        {
            // Updates every row with the matching handle.
            var toUpdate = _devices.Where(d => d.DeviceHandle == e.DeviceHandle).ToList();
            toUpdate.ForEach(d => d.UpdateLastSeenTime(e.LastSeen));
        }
        /// <summary>
        /// Returns a copied list, so callers can enumerate it while the collection changes.
        /// </summary>
        internal IEnumerable<DiscoveredDeviceViewModel> GetSelectedDevices() => _devices.Where(device => device.IsSelected).ToList();

        /// <summary>
        /// True for an empty list, since All has no element to reject.
        /// </summary>
        internal bool AreAllSelected() => _devices.All(a => a.IsSelected);


        public string Name => _connectableNetworkVm.Name;

        public IPAddress Address => _connectableNetworkVm.Address;
        /// <summary>
        /// IPAddress.Address throws for IPv6 addresses, so this works only for IPv4 network rows.
        /// </summary>
        public long AddressLong => Address.Address;

        public bool ConnectEnabled => _connectableNetworkVm.Connect.CanExecute(null);

        public bool IgnoreEnabled => _connectableNetworkVm.Ignore.CanExecute(null);

        public ICommand Connect => _connectableNetworkVm.Connect;

        public ICommand Ignore => _connectableNetworkVm.Ignore;

        public Int32 DeviceCount => _devices.Count;
    }
}
