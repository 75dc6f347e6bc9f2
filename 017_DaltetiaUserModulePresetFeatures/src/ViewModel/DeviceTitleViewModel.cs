using System.ComponentModel;
using System.Linq;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.IO;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The name of one device in a device memory transfer. It follows the device's name entity
    /// until DisposeOf is called; a device without one shows the name of its device info.
    /// </summary>
    internal sealed class DeviceTitleViewModel : BindableBase
    {
        private readonly DevName _devName;

        public DeviceTitleViewModel(IDevice device)
        {
            Device = device;
            _devName = device.Layout?.AllEntities.OfType<DevName>().FirstOrDefault();
            if (_devName != null)
                _devName.PropertyChanged += DevName_PropertyChanged;
        }

        public IDevice Device { get; }

        public string DeviceName
        {
            get
            {
                var name = _devName?.Value?.Trim('\0', ' ');
                return string.IsNullOrEmpty(name) ? Device.DeviceInfo?.DeviceName : name;
            }
        }

        private void DevName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(DeviceName));
        }

        internal void DisposeOf()
        {
            if (_devName != null)
                _devName.PropertyChanged -= DevName_PropertyChanged;
        }
    }
}
