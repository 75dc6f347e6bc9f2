/*
 * Acts as a discovery service that MEF exports as a shared IDeviceDiscoveryService with its own
 * metadata tag. Its only state is a running flag: Start and Stop toggle it and raise Started or
 * Stopped, and the device list is always empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Daltetia.IO;

namespace Daltetia.IO.Mock.Providers
{
    /// <summary>
    /// With the shared creation policy, MEF gives every importer the same instance, so they all
    /// read the same IsRunning flag.
    /// </summary>
    [Export(typeof(IDeviceDiscoveryService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [DeviceDiscoveryServiceMetaData("mock.virtual.device.discovery.perf", true)]
    public class MockDeviceDiscoveryService : IDeviceDiscoveryService
    {
        private bool _isRunning = false;

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        public event EventHandler<IDeviceDiscoveredInfo> DeviceFound;
        public event EventHandler<IDeviceDiscoveredInfo> DeviceLost;
        /// <summary>
        /// Builds a new, empty read-only collection on each call.
        /// </summary>
        public ReadOnlyCollection<IDeviceDiscoveredInfo> DiscoveredDevices()
        {
            return new ReadOnlyObservableCollection<IDeviceDiscoveredInfo>(
                new ObservableCollection<IDeviceDiscoveredInfo>());
        }

        public event EventHandler<DeviceConnectedEventArgs> DeviceConnected;

        public event EventHandler Started;

        public event EventHandler Stopped;

        public void Close(uint deviceHandle)
        {
            throw new NotImplementedException();
        }

        public Task<Dictionary<IDeviceInfo, bool>> RequestConnection(
            IEnumerable<IDeviceInfo> devicesToConnect)
        {
            throw new NotImplementedException();
        }

        public void Start()
        {
            // The flag is set before Started fires, so handlers that read IsRunning see true.
            _isRunning = true;
            Started?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            // The flag is cleared before Stopped fires, so handlers see false.
            _isRunning = false;
            Stopped?.Invoke(this, EventArgs.Empty);
        }
    }
}
