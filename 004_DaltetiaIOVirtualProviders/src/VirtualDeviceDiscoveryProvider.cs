using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

using Daltetia.IO.Virtual.Providers.Properties;

using Prism.Events;

using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.Events;

namespace Daltetia.IO.Virtual.Providers
{
    /// <summary>
    /// Discovery component for virtual device providing device discovery context.
    /// </summary>
    [Export(typeof(IDeviceDiscoveryService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [DeviceDiscoveryServiceMetaData("virtual.device.discovery.1", true)]
    internal sealed class VirtualDeviceDiscoveryProvider : IDeviceDiscoveryService, IDisposable
    {
        /// <summary>
        /// Handles count down from Int32.MaxValue: the first device gets 2147483647, the next
        /// 2147483646.
        /// </summary>
        private uint _deviceHandle;

        private readonly IEventAggregator _eventAggregator;

        private readonly ObservableCollection<IDeviceDiscoveredInfo> _discoveredDevices =
            new ObservableCollection<IDeviceDiscoveredInfo>();

        /// <summary>
        /// Pre-incremented before use, so the first name is "#1". It is shared by both create paths
        /// and never reset.
        /// </summary>
        private int _deviceCounter;

        private bool _disposed;

        /// <summary>
        /// Class constructor implementation.
        /// </summary>
        [ImportingConstructor]
        public VirtualDeviceDiscoveryProvider(IEventAggregator eventAggregator)
        {
            _deviceHandle = (uint)Int32.MaxValue;
            this._eventAggregator = eventAggregator;
        }

        #region IDeviceDiscoveryService Members

        /// <summary>
        /// Implementation of the event of a device discovered by an access channel.
        /// </summary>
        public event EventHandler<IDeviceDiscoveredInfo> DeviceFound;

        /// <summary>
        /// Implementation of the event of a device lost by an access channel.
        /// </summary>
        public event EventHandler<IDeviceDiscoveredInfo> DeviceLost;

        /// <summary>
        /// Implementation of the event of a device connected by an access channel.
        /// </summary>
        public event EventHandler<DeviceConnectedEventArgs> DeviceConnected;

        /// <summary>
        /// Implementation of the event of a device discovery service started.
        /// </summary>
        public event EventHandler Started;

        /// <summary>
        /// Implementation of the event of a device discovery service stopped.
        /// </summary>
        public event EventHandler Stopped;

        /// <summary>
        /// Implementation of the property to indicate whether a device discovery service is running.
        /// </summary>
        /// <value><c>true</c> if is running; otherwise, <c>false</c>.</value>
        public bool IsRunning => true;

        /// <summary>
        /// Returns the device access information once a device is discovered by an access channel.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<IDeviceDiscoveredInfo> DiscoveredDevices()
        {
            // A read-only view over the live collection, so later changes show through it.
            return new ReadOnlyCollection<IDeviceDiscoveredInfo>(_discoveredDevices);
        }

        /// <summary>
        /// A virtual device is connected when it is created, never found first, so there is
        /// nothing to connect on request: each device is reported as not connected.
        /// </summary>
        public Task<Dictionary<IDeviceInfo, bool>> RequestConnection(IEnumerable<IDeviceInfo> devicesToConnect)
        {
            return Task.FromResult(devicesToConnect.Distinct().ToDictionary(d => d, d => false));
        }

        /// <summary>
        /// A virtual connection holds nothing to close.
        /// </summary>
        public void Close(uint deviceHandle)
        {
        }

        /// <summary>
        /// Implementation of the start method of a device discovery service or access channel.
        /// </summary>
        public void Start()
        {
            // Paired with the unsubscriptions in Stop and Dispose.
            _eventAggregator.GetEvent<CreateVirtualDeviceEvent>().Subscribe(CreateDevice);
            _eventAggregator.GetEvent<CreateVirtualDeviceInRackEvent>().Subscribe(CreateDeviceInRack);

            Started?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Same as CreateDevice, but adds the rack location and position and uses the name "Virtual
        /// Device #n" instead of the model name.
        /// </summary>
        private void CreateDeviceInRack(NewRackedVirtualDeviceInfo info)
        {
            var deviceInfo = new VirtualDeviceDeviceInfo
            {
                DeviceHandle = _deviceHandle--,
                DeviceName = String.Format("Virtual Device #{0}", ++_deviceCounter),
                InterfaceNo = info.InterfaceNo,
                ModelNo = info.ModelNo,
                IsDanteInstalled = info.IsDanteInstalled,
                Architecture = DeviceArchitectureResolver.Resolve(info.ModelNo, info.Architecture),
                InputChannelCount = info.InputChannelCount,
                OutputChannelCount = info.OutputChannelCount,
                IsAuthenticated = true,
                OemBrandId = info.OemBrandId,
                OemBrandName = info.OemBrandName,
                OemModelName = info.OemModelName,
                FirmwareVersion = Int32.MinValue,
                RackLocation = info.RackLocation,
                RackPosition = info.RackPosition
            };

            // There is no discovery step; the unit is reported connected straight away.
            var connection = new VirtualConnection(deviceInfo);

            // With no subscriber, the created connection is dropped.
            DeviceConnected?.Invoke(this, new DeviceConnectedEventArgs(connection));
        }

        /// <summary>
        /// Implementation of the stop method of a device discovery service or access channel.
        /// </summary>
        public void Stop()
        {
            _eventAggregator.GetEvent<CreateVirtualDeviceEvent>().Unsubscribe(CreateDevice);
            _eventAggregator.GetEvent<CreateVirtualDeviceInRackEvent>().Unsubscribe(CreateDeviceInRack);
            Stopped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Named "{OemModelName} #{n} {ConnectionNameComponent}", with n taken from the shared
        /// counter.
        /// </summary>
        internal void CreateDevice(NewVirtualDeviceInfo info)
        {
            var deviceInfo = new VirtualDeviceDeviceInfo
            {
                DeviceHandle = _deviceHandle--,
                DeviceName = $"{info.OemModelName} #{++_deviceCounter} {Virtual.Providers.Properties.Resources.ConnectionNameComponent}",
                InterfaceNo = info.InterfaceNo,
                ModelNo = info.ModelNo,
                IsDanteInstalled = info.IsDanteInstalled,
                Architecture = DeviceArchitectureResolver.Resolve(info.ModelNo, info.Architecture),
                InputChannelCount = info.InputChannelCount,
                OutputChannelCount = info.OutputChannelCount,
                IsAuthenticated = true,
                OemBrandId = info.OemBrandId,
                OemBrandName = info.OemBrandName,
                OemModelName = info.OemModelName,
                FirmwareVersion = Int32.MinValue
            };

            var connection = new VirtualConnection(deviceInfo);

            DeviceConnected?.Invoke(this, new DeviceConnectedEventArgs(connection));
        }

        /// <summary>
        /// Part of the <see cref="IDisposable"/> contract.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribes the virtual device creation events for this provider.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // Guarded so the unsubscriptions run only once.
            if (!_disposed)
            {
                if (disposing)
                {
                    _eventAggregator.GetEvent<CreateVirtualDeviceEvent>().Unsubscribe(CreateDevice);
                    _eventAggregator.GetEvent<CreateVirtualDeviceInRackEvent>().Unsubscribe(CreateDeviceInRack);
                }

                _disposed = true;
            }
        }

        #endregion
    }
}
