/*
 * Keeps track of which single device is the source for binding a virtual device, and exposes a
 * binding-source view model for the view. Selection events from the event aggregator drive it. A
 * device with a TCP/IP connection gets a VirtualDeviceBindingSourceViewModel. A null or non-TCP/IP
 * device, a multiple selection, or termination of the selected physical device resets it to the
 * no-source placeholder. Configure later reads that source's options and asks the forwarding
 * provider to forward state to a virtual device.
 */
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Devices.Explorer.Module.ViewModel;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;
using Daltetia.Session;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Daltetia.Host.Infrastructure;
using System;

namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    /// <summary>
    /// Shared creation policy gives one instance per container, so every importer sees the same
    /// selection.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class VirtualDeviceBindingConfigurationViewModel : BindableBase, IDisposable
    {
        private bool _isDisposed;
        private IDevice _selectedDevice;
        private readonly IDeviceCurrentStateForwardingProvider _forwardingProvider;

        private readonly AttachedDeviceSupervisors _attachedDevices;

        [ImportingConstructor]
        public VirtualDeviceBindingConfigurationViewModel(
            IEventAggregator eventAggregator,
            AttachedDeviceSupervisors attachedDevices,
            IDeviceCurrentStateForwardingProvider forwardingProvider)
        {
            _forwardingProvider = forwardingProvider;
            _attachedDevices = attachedDevices;
            _attachedDevices.Physical.TerminateDevice += Physical_TerminateDevice;

            eventAggregator.GetEvent<DeviceSelectedEvent>().Subscribe(SetSelected);
            eventAggregator.GetEvent<MultipleDevicesSelectedEvent>().Subscribe(Clear);
        }

        /// <summary>
        /// The list argument is ignored; the other paths pass null.
        /// </summary>
        private void Clear(List<IDevice> list)
        {
            _selectedDevice = null;
            SelectedBindingSource = new NoVirtualDeviceBindingSouceViewModel();
            RaisePropertyChanged(nameof(SelectedBindingSource));
        }

        private void Physical_TerminateDevice(object sender, TerminateDeviceEventArgs e)
        {
            // Reference comparison, so only termination of the currently selected device clears
            // the selection.
            if (this._selectedDevice == e.Device)
            {
                this.Clear(null);
            }
        }

        private void SetSelected(IDevice device)
        {
            if (device != null &&
                device.Connection is ITcpipConnection)
            {
                _selectedDevice = device;
                SelectedBindingSource = new VirtualDeviceBindingSourceViewModel(device);
                RaisePropertyChanged(nameof(SelectedBindingSource));
            }
            else
            {
                this.Clear(null);
            }
        }

        /// <summary>
        /// Null until the first selection event, then either a binding source or the no-source
        /// placeholder.
        /// </summary>
        public object SelectedBindingSource { get; private set; }

        private void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _attachedDevices.Physical.TerminateDevice -= Physical_TerminateDevice;
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal void Configure(VirtualDeviceViewModel device)
        {
            // Nothing is selected yet, or the selection was cleared.
            if (this._selectedDevice == null)
                return;

            if (this.SelectedBindingSource == null)
                return;

            // The placeholder fails this cast, so a cleared selection forwards nothing, and
            // nothing is forwarded unless BindToDevice is set.
            var deviceSource = this.SelectedBindingSource as VirtualDeviceBindingSourceViewModel;
            if (deviceSource != null &&
                deviceSource.BindToDevice)
            {
                // Forwards from the selected device to the virtual device's own Device, carrying
                // over the user's meter choices.
                this._forwardingProvider.Forward(this._selectedDevice, device.Device,
                    new DeviceCurrentStateForwardingOptions
                    {
                        ForwardInputMeters = deviceSource.ForwardInputMeters,
                        ForwardOutputMeters = deviceSource.ForwardOutputMeters,
                    });
            }
        }
    }
}
