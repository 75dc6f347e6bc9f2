using System.Collections.ObjectModel;

using Prism.Mvvm;

using Daltetia.Data;
using Daltetia.IO;


namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    internal abstract class DeviceViewModelBase : BindableBase
    {
        private readonly IDevice _device;
        private readonly DevName _deviceNameEntity;
        private readonly string _modelName;
        private readonly ObservableCollection<DriveModuleViewModel> _modules;

        public virtual IDevice Device => _device;

        public string DeviceName
        {
            get => _deviceNameEntity.Value;
            set => _deviceNameEntity.Value = value;
        }

        public string ModelName => _modelName;

        /// <summary>
        /// Name changes can come from a thread other than the UI thread, so the notification is
        /// sent through the dispatcher. It is skipped when no Application or Dispatcher exists.
        /// </summary>
        protected DeviceViewModelBase(IDevice device)
        {
            _device = device;
            _deviceNameEntity = device.Layout.DeviceName;
            _deviceNameEntity.PropertyChanged +=
                (s, e) => { System.Windows.Application.Current?.Dispatcher?.Invoke
                    (() => RaisePropertyChanged(nameof(DeviceName))); };
            _modelName = _device.DeviceInfo.OemModelName;
            _modules = new ObservableCollection<DriveModuleViewModel>();
        }

        public ObservableCollection<DriveModuleViewModel> Modules => _modules;
    }
}
