using Prism.Mvvm;

namespace Daltetia.Firmware.Update.Module.ViewModel
{
    /// <summary>
    /// One row of the gang firmware update list: a selected device with a usable IP address, the
    /// check the user sets to include it in an update, and the upload progress.
    /// </summary>
    public class FirmwareUpdateDeviceViewModel : BindableBase
    {
        private readonly uint _deviceHandle;
        private bool _isOnline;
        private bool _isChecked;
        private long _progress;

        public FirmwareUpdateDeviceViewModel(string deviceName,
                                             string modelName,
                                             int modelNumber,
                                             string deviceIpAddressString,
                                             int firmwareVersion,
                                             bool isOnline,
                                             uint deviceHandle)
        {
            DeviceName = deviceName;
            ModelName = modelName;
            ModelNumber = modelNumber;
            DeviceIpAddressString = deviceIpAddressString;
            FirmwareVersion = firmwareVersion;
            _isOnline = isOnline;
            _deviceHandle = deviceHandle;
        }

        public string DeviceName { get; }

        public string ModelName { get; }

        public int ModelNumber { get; }

        public string DeviceIpAddressString { get; }

        public int FirmwareVersion { get; }

        public bool IsOnline
        {
            get => _isOnline;
            set => SetProperty(ref _isOnline, value);
        }

        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        /// <summary>
        /// Upload progress in percent, as reported by the uploader.
        /// </summary>
        public long Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public bool HasGarsanixHandle(uint deviceHandle)
        {
            return _deviceHandle == deviceHandle;
        }
    }
}
