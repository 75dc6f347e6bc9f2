/*
 * Row for one discovered device. It holds the discovery record, the handle captured at
 * construction, the last-seen time, the latest TCP connectivity diagnosis and network-placement
 * details, and exposes connect, amber and ignore commands. Each update raises change notifications
 * for the properties derived from it; for example, a last-seen change also refreshes LastSeen and
 * ShowLastSeen. Selection changes are reported to the owner through the callback passed in.
 */
using Daltetia.IO;
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Input;
using System.Threading.Tasks;
using Daltetia.NetworkConfig.Explorer.Module.Model;
using System.Threading;

namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
    internal class DiscoveredDeviceViewModel : ToggleSelectedViewModel
    {
        private uint _deviceHandle;
        private readonly Action<bool> _selectChanged;
        private readonly ICommand _connectCommand;
        private readonly ICommand _amberCommand;
        private readonly ICommand _ignoreCommand;
        private ICommand _cantExecuteCommand;

        private DateTime? _lastSeen;

        private DiscoveryTcpDiagnostics.ConnectivityDiagnosis _connectivity;

        private ObservedNetworkSource _observedSource;
        private string _connectedViaAdapterName;
        private NetworkIssue _networkIssue;

        internal DiscoveredDeviceViewModel(IDeviceDiscoveredInfo deviceInfo, ICommand connectCommand, ICommand amberCommand, ICommand ignoreCommand, Action<bool> selectChanged)
        {
            DeviceInfo = deviceInfo;

            _deviceHandle = deviceInfo.DeviceHandle;
            _connectCommand = connectCommand;
            _amberCommand = amberCommand;
            _ignoreCommand = ignoreCommand;
            _selectChanged = selectChanged;

            this.PropertyChanged += DiscoveredDeviceViewModel_PropertyChanged;
        }

        /// <summary>
        /// Forwards every IsSelected change, with its new value, to the owner's callback.
        /// </summary>
        private void DiscoveredDeviceViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsSelected))
            {
                _selectChanged(IsSelected);
            }
        }

        public IDeviceDiscoveredInfo DeviceInfo { get; }

        public Task<bool> IsOnNetwork(IPAddress nicAddress, CancellationToken ct)
            => DeviceInfo?.IsOnNetwork(nicAddress, ct) ?? Task.FromResult<bool>(false);

        /// <summary>
        /// Numeric IPAddress.Address value used as the sort key; this throws for IPv6 addresses.
        /// </summary>
        public long LocalIpAddressLong => DeviceInfo.LocalIpAddress.Address;

        public string LocalIpAddressString => DeviceInfo.LocalIpAddress.ToString();

        internal void UpdateLastSeenTime(DateTime? lastSeen)
        {
            LastSeenNullable = lastSeen;
        }

        /// <summary>
        /// Raises both properties that read _connectivity, so the warning flag and its text update
        /// together.
        /// </summary>
        internal void SetConnectivityState(DiscoveryTcpDiagnostics.ConnectivityDiagnosis result)
        {
            _connectivity = result;
            RaisePropertyChanged(nameof(ShowConnectivityIssues));
            RaisePropertyChanged(nameof(ConnectivityIssueMessage));
        }

        /// <summary>
        /// How the adapter the device is listed under was identified.
        /// </summary>
        public ObservedNetworkSource ObservedSource
        {
            get => _observedSource;
            set => SetProperty(ref _observedSource, value);
        }

        /// <summary>
        /// The adapter the device is connected through when it is not the one it is listed under;
        /// otherwise null.
        /// </summary>
        public string ConnectedViaAdapterName
        {
            get => _connectedViaAdapterName;
            set => SetProperty(ref _connectedViaAdapterName, value);
        }

        /// <summary>
        /// What must change on the network for this device to work; null when nothing.
        /// </summary>
        public NetworkIssue NetworkIssue => _networkIssue;

        /// <summary>
        /// Stores the issue and notifies the binding; pass null when nothing on the network needs
        /// to change.
        /// </summary>
        internal void SetNetworkIssue(NetworkIssue issue)
        {
            _networkIssue = issue;
            RaisePropertyChanged(nameof(NetworkIssue));
        }

        public string DeviceName => DeviceInfo?.DeviceName ?? "Offline";
        public string OemModelName => DeviceInfo?.OemModelName ?? "Offline";

        public uint DeviceHandle => DeviceInfo?.DeviceHandle ?? _deviceHandle;

        public bool ShowLastSeen => _lastSeen.HasValue;

        /// <summary>
        /// MinValue when no time is known; ShowLastSeen tells the view whether to show it.
        /// </summary>
        public DateTime LastSeen => _lastSeen ?? DateTime.MinValue;

        internal DateTime? LastSeenNullable
        {
            get
            {
                return _lastSeen;
            }
            set
            {
                // Notifies only on a real change; going from null to a value counts as a change.
                if (_lastSeen != value)
                {
                    _lastSeen = value;
                    RaisePropertyChanged(nameof(LastSeenNullable));
                    RaisePropertyChanged(nameof(LastSeen));
                    RaisePropertyChanged(nameof(ShowLastSeen));
                }
            }
        }

        /// <summary>
        /// True only when there is no last-seen time and a diagnosis other than Reachable exists;
        /// no diagnosis counts as Reachable. For example, an OperationCancelled diagnosis with
        /// LastSeenNullable null gives true, and the same diagnosis with a last-seen time gives
        /// false.
        /// </summary>
        public bool ShowConnectivityIssues => !ShowLastSeen && (_connectivity?.Kind ?? DiscoveryTcpDiagnostics.ConnectivityDiagnosisKind.Reachable) != DiscoveryTcpDiagnostics.ConnectivityDiagnosisKind.Reachable;

        public string ConnectivityIssueMessage => _connectivity?.Summary ?? string.Empty;

        public bool IsOnline => DeviceInfo != null;
        
        /// <summary>
        /// CanExecute is queried each time the property is read; no change notification is raised
        /// for these flags.
        /// </summary>
        public bool ConnectEnabled => _connectCommand.CanExecute(null);

        public bool AmberEnabled => _amberCommand.CanExecute(null);

        public bool IgnoreEnabled => _ignoreCommand.CanExecute(null);

        public ICommand Connect => _connectCommand;

        public ICommand Amber => _amberCommand;

        public ICommand Ignore => _ignoreCommand;
    }
}
