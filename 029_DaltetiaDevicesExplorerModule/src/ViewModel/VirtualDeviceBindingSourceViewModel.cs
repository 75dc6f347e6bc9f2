/*
 * Presents a device for binding: its name, OEM model name and TCP/IP address are copied in the
 * constructor, and three flags for binding and meter forwarding raise change notifications through
 * Prism's SetProperty.
 */
using System.ComponentModel;
using Prism.Mvvm;
using Daltetia.IO;

namespace Daltetia.Devices.Explorer.Module.ViewModel { 
    internal sealed class VirtualDeviceBindingSourceViewModel : BindableBase {
        private readonly IDevice _subject;
        private bool _bind;
        private bool _forwardOutputMeters;
        private bool _forwardInputMeters;

        public VirtualDeviceBindingSourceViewModel(IDevice device) {
            _subject = device;
            Name = device.DeviceInfo.DeviceName;
            ModelName = device.DeviceInfo.OemModelName;
            // The connection must implement ITcpipConnection, or the as-cast yields null and
            // reading Address throws.
            IPAddress = (device.Connection as ITcpipConnection).Address.ToString();
        }

        public string Name { get; private set; }

        public string ModelName { get; private set; }

        public string IPAddress { get; private set; }

        /// <summary>
        /// Re-reads Name from the device whatever property changed, and raises the notification
        /// itself because Name's private setter does not.
        /// </summary>
        private void Subject_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            Name = _subject.DeviceInfo.DeviceName;
            RaisePropertyChanged(nameof(Name));
        }

        public bool BindToDevice {
            get => _bind;
            set => SetProperty(ref _bind, value);
        }

        public bool ForwardInputMeters {
            get => _forwardInputMeters;
            set => SetProperty(ref _forwardInputMeters, value);
        }

        public bool ForwardOutputMeters {
            get => _forwardOutputMeters;
            set => SetProperty(ref _forwardOutputMeters, value);
        }
    }
}
