/*
 * Extends a discovered-device row with a connected IDevice. The device's layout supplies a live
 * name, and its disconnect event stamps the row's last-seen time with the current UTC time. Name
 * changes are re-raised as DeviceName changes. Dispose detaches both handlers, so the device and
 * name objects no longer hold this row.
 */
using Prism.Events;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.IO;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;

namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
    sealed class ConnectedDeviceViewModel : DiscoveredDeviceViewModel, IDisposable
    {
        private readonly IDevice _device;
        private readonly DevName _deviceName;
        internal ConnectedDeviceViewModel(IDevice device, IDeviceDiscoveredInfo deviceInfo, ICommand connectCommand, ICommand amberCommand, ICommand ignoreCommand, Action<bool> selectChanged)
            : base(deviceInfo, connectCommand, amberCommand, ignoreCommand, selectChanged)
        {
            // The device is required; the name object is read from its layout straight after.
            _device = device ?? throw new ArgumentNullException(nameof(device));
            _device.DeviceDisconnected += Device_DeviceDisconnected;

            _deviceName = _device.Layout.DeviceName;
            _deviceName.PropertyChanged += _deviceName_PropertyChanged;
        }

        public void Dispose()
        {
            _device.DeviceDisconnected -= Device_DeviceDisconnected;
            if (_deviceName != null)
            {
                _deviceName.PropertyChanged -= _deviceName_PropertyChanged;
            }
        }

        void _deviceName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(DeviceName));
        }

        void Device_DeviceDisconnected(object sender, DeviceDisconnectedEventArgs e)
        {
            UpdateLastSeenTime(DateTime.UtcNow);
        }

        /// <summary>
        /// Declared with the same name as the base property rather than overriding it, so code
        /// holding the row as a DiscoveredDeviceViewModel reads the discovery name instead.
        /// </summary>
        public string DeviceName => _deviceName?.Value ?? base.DeviceName;        
    }
}
