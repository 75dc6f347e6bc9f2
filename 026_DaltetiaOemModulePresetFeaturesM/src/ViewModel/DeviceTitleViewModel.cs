/*
 * Exposes one device's layout name to bindings and raises DeviceName whenever the name object
 * reports a change, until Dispose detaches the handler.
 */
using System;
using System.ComponentModel;
using Prism.Mvvm;
using Daltetia.IO;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The name of one target device, kept in step with the device until disposed.
    /// </summary>
    internal sealed class DeviceTitleViewModel : BindableBase, IDisposable
    {
        private readonly IDevice _device;
        private bool _isDisposed;

        public DeviceTitleViewModel(IDevice device)
        {
            _device = device;
            // The handler on the device's name object keeps this view model referenced from the
            // device until Dispose removes it.
            _device.Layout.DeviceName.PropertyChanged += DeviceName_PropertyChanged;
        }

        public string DeviceName => _device.Layout.DeviceName.Value;

        private void DeviceName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the name object, whatever its property name, is reported as a
            // DeviceName change.
            RaisePropertyChanged(nameof(DeviceName));
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _device.Layout.DeviceName.PropertyChanged -= DeviceName_PropertyChanged;
            _isDisposed = true;
        }
    }
}
