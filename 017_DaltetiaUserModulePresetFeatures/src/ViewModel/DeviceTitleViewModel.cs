using System.ComponentModel;
using Prism.Mvvm;
using Daltetia.IO;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The name of one device in a device memory transfer, kept in step with the device's name
    /// entity until DisposeOf is called.
    /// </summary>
    internal sealed class DeviceTitleViewModel : BindableBase
    {
        private readonly IDevice _device;

        public DeviceTitleViewModel(IDevice device)
        {
            _device = device;
            _device.Layout.DeviceName.PropertyChanged += DeviceName_PropertyChanged;
        }

        public string DeviceName => _device.Layout.DeviceName.Value;

        private void DeviceName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(DeviceName));
        }

        internal void DisposeOf()
        {
            _device.Layout.DeviceName.PropertyChanged -= DeviceName_PropertyChanged;
        }
    }
}
