/*
 * Wraps a discovered device, or an offline one known only by handle, for display with connect,
 * amber and ignore commands. Name, model and handle come from the discovery info when present,
 * else from "Offline" and the stored handle. The last-seen time arrives through
 * UpdateLastSeenTime, with change notifications for the bound view. The local interface facing the
 * device is found by routing a UDP socket toward it.
 */
namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Windows.Input;
    using Daltetia.IO;

    internal sealed class ConnectableDeviceViewModel
        : ToggleSelectedViewModel
    {
        private readonly ICommand _connectCommand;
        private readonly ICommand _amberCommand;
        private readonly ICommand _ignoreCommand;
        private uint _deviceHandle;
        private ICommand _cantExecuteCommand;
        private DateTime? _lastSeen;

        /// <summary>
        /// Builds an offline entry: DeviceInfo stays null, so IsOnline is false and DeviceHandle
        /// returns the given handle.
        /// </summary>
        public ConnectableDeviceViewModel(uint deviceHandle, ICommand connectCommand, ICommand amberCommand, ICommand ignoreCommand)
        {
            _deviceHandle = deviceHandle;
            _connectCommand = connectCommand;
            _amberCommand = amberCommand;
            _ignoreCommand = ignoreCommand;
        }

        /// <summary>
        /// Builds an online entry; the handle then comes from deviceInfo.
        /// </summary>
        internal ConnectableDeviceViewModel(IDeviceDiscoveredInfo deviceInfo, ICommand connectCommand, ICommand amberCommand, ICommand ignoreCommand)
        {
            this.DeviceInfo = deviceInfo;
            _connectCommand = connectCommand;
            _amberCommand = amberCommand;
            _ignoreCommand = ignoreCommand;
        }

        public IDeviceDiscoveredInfo DeviceInfo { get; }

        /// <summary>
        /// Each read builds a new Lazy, so results are not cached across reads.
        /// </summary>
        public Lazy<IPAddress> NicAddress
        {
            get
            {
                return new Lazy<IPAddress>(GetLocalInterfaceAddress);
            }
        }

        private IPAddress? GetLocalInterfaceAddress()
        {
            if (DeviceInfo == null)
            {
                return null;
            }
            var deviceIp = DeviceInfo.LocalIpAddress;
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                try
                {

                    // Connecting a UDP socket sends nothing; it makes the OS choose a route, so
                    // LocalEndPoint becomes the address of the outgoing interface.
                    socket.Connect(deviceIp, 1);
                    if (socket.LocalEndPoint is IPEndPoint endPoint)
                    {
                        return endPoint.Address;
                    }
                }
                catch (Exception ex)
                {
                    // Handle exceptions (e.g., socket errors)
                    Console.WriteLine($"Error determining network interface for {deviceIp}: {ex.Message}");
                }
            }


            return null;
        }


        internal void UpdateLastSeenTime(DateTime? lastSeen)
        {
            this.LastSeenNullable = lastSeen;
        }

        public string DeviceName => this.DeviceInfo?.DeviceName ?? "Offline";

        public string OemModelName => this.DeviceInfo?.OemModelName ?? "Offline";

        public uint DeviceHandle => this.DeviceInfo?.DeviceHandle ?? _deviceHandle;

        public bool ShowLastSeen => this._lastSeen.HasValue;

        public DateTime LastSeen => _lastSeen ?? DateTime.MinValue;

        internal DateTime? LastSeenNullable
        {
            // Never yields null: an unset time reads as DateTime.MinValue, so ShowLastSeen, not
            // this getter, tells whether a time exists.
            get => new DateTime?(this._lastSeen ?? DateTime.MinValue); 
            set
            {
                // Notifies only on a real change; LastSeen and ShowLastSeen derive from the same
                // field, so they are raised too.
                if (this._lastSeen != value)
                {
                    this._lastSeen = value;
                    this.RaisePropertyChanged(nameof(LastSeenNullable));
                    this.RaisePropertyChanged(nameof(LastSeen));
                    this.RaisePropertyChanged(nameof(ShowLastSeen));
                }
            }
        }

        public bool IsOnline => this.DeviceInfo != null;

        /// <summary>
        /// These call CanExecute on each read and raise no change notification of their own.
        /// </summary>
        public bool ConnectEnabled => _connectCommand.CanExecute(null);

        public bool AmberEnabled => _amberCommand.CanExecute(null);

        public bool IgnoreEnabled => _ignoreCommand.CanExecute(null);

        public ICommand Connect => _connectCommand;

        public ICommand Amber => _amberCommand;

        public ICommand Ignore => _ignoreCommand;
    }
}
