/*
 * Represents one local network row that offers connect and ignore commands but has no devices of
 * its own. It is built either from a raw NetworkInterface and address, or from an adapter snapshot
 * plus one of that adapter's IPv4 networks. The UnknownAdapter factory uses the second form with a
 * placeholder adapter and no network, so the row's address falls back to
 * NetworkPlacement.UnknownAdapter. The enabled flags call the passed commands' CanExecute with a
 * null parameter every time they are read.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Input;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.NetworkConfig.Explorer.Module.Model;
using Daltetia.Host.Infrastructure;
using Daltetia.NetworkConfig.Explorer.Module.Comparers;
using System.Net.Sockets;
using Daltetia.IO;

namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
    sealed class ConnectableNetworkViewModel : ToggleSelectedViewModel
    {
        private readonly ICommand _connectCommand;
        private readonly ICommand _ignoreCommand;

        /// <summary>
        /// Always false, and Devices below builds a new empty list on each read, so this row never
        /// lists devices.
        /// </summary>
        public bool HasDevices => false;
        public List<DiscoveredDeviceViewModel> Devices => new List<DiscoveredDeviceViewModel>();

        private readonly NetworkInterface _nic;
        private readonly IPAddress _ipAddress;
        private readonly LocalNetworkAdapter _adapter;
        private readonly LocalIpv4Network _network;

        /// <summary>
        /// Raw-interface form: the adapter and network stay null, so Name is read from the
        /// NetworkInterface and AddressText is empty.
        /// </summary>
        public ConnectableNetworkViewModel(NetworkInterface nic, IPAddress ipAddress, ICommand connectCommand, ICommand ignoreCommand)
        {
            _nic = nic;
            _ipAddress = ipAddress;
            _connectCommand = connectCommand;
            _ignoreCommand = ignoreCommand;
        }

        /// <summary>
        /// One IPv4 network of an adapter snapshot; a null network stands for the unknown adapter.
        /// </summary>
        public ConnectableNetworkViewModel(LocalNetworkAdapter adapter, LocalIpv4Network network, ICommand connectCommand, ICommand ignoreCommand)
        {
            _adapter = adapter;
            _network = network;
            // A null network takes the unknown-adapter address, which is exactly the value
            // IsUnknownAdapter compares against.
            _ipAddress = network?.Address ?? NetworkPlacement.UnknownAdapter;
            _connectCommand = connectCommand;
            _ignoreCommand = ignoreCommand;
        }

        /// <summary>
        /// The row for devices placed on no local adapter (NetworkPlacement.UnknownAdapter).
        /// </summary>
        public static ConnectableNetworkViewModel UnknownAdapter(ICommand connectCommand, ICommand ignoreCommand)
            => new ConnectableNetworkViewModel(
                new LocalNetworkAdapter(null, NetworkIssues.UnknownAdapterName, 0, NetworkInterfaceType.Unknown, 0, null),
                null, connectCommand, ignoreCommand);

        /// <summary>
        /// Prefers the snapshot adapter's name and uses the NetworkInterface name only when no
        /// adapter was given.
        /// </summary>
        public string Name => _adapter?.Name ?? _nic.Name;

        public LocalNetworkAdapter Adapter => _adapter;

        public LocalIpv4Network Network => _network;

        public bool IsUnknownAdapter => _ipAddress.Equals(NetworkPlacement.UnknownAdapter);

        /// <summary>
        /// Empty when there is no network, as for the unknown-adapter row.
        /// </summary>
        public string AddressText => _network?.ToString() ?? string.Empty;
        
        public IPAddress Address => _ipAddress;

        public bool ConnectEnabled => _connectCommand.CanExecute(null);

        public bool IgnoreEnabled => _ignoreCommand.CanExecute(null);

        public ICommand Connect => _connectCommand;

        public ICommand Ignore => _ignoreCommand;
    }
}
