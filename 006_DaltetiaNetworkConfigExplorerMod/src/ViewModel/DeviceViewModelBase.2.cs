/*
 * Wraps a device so a view can bind to its name, model name, mute status and lifecycle state. The
 * constructor takes the name entity and the single Muteall entity from the device layout and
 * subscribes to the device's lifecycle events. Each lifecycle handler queues a State change
 * through SafeGuiInvoker, so bound views are told of it on the GUI side. Changes to the name or
 * mute entity raise PropertyChanged for DeviceName or MuteState, and the current value is read
 * from the entity again.
 */
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using System;
using System.Linq;
using System.Windows;

namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
    abstract class DeviceViewModelBase : BindableBase
    {
        private bool _isSelected = false;
        private DeviceViewState _state;
        /// <summary>
        /// The one Muteall entity from the layout, kept so that MuteState can read its Value each
        /// time it is asked.
        /// </summary>
        private Muteall _mutleyAll;
        private object? _selectedItem;
        private readonly IDevice _device;
        private readonly IEventAggregator _eventAggregator;
        private readonly DevName _deviceNameEntity;
        private readonly String _modelName;

        public virtual IDevice Device => _device;

        public String DeviceName
        {
            get => _deviceNameEntity.Value;
            set => _deviceNameEntity.Value = value;
        }

        public DeviceViewState State
        {
            get => _state;
            private set => SetProperty(ref _state, value);
        }
        

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }

        public object? SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
            }
        }

        public String ModelName => _modelName;

        /// <summary>
        /// A Value of true maps to Muted and false maps to Normal; nothing is cached, so the
        /// notification comes from the handler hooked up in the constructor.
        /// </summary>
        public MuteState MuteState => _mutleyAll.Value ? MuteState.Muted : MuteState.Normal;

        protected DeviceViewModelBase(IDevice device, IEventAggregator eventAggregator)
        {
            _device = device;
            _eventAggregator = eventAggregator;
            _deviceNameEntity = device.Layout.DeviceName;

            _device.Ready += Device_Ready;
            _device.Terminated += Device_Terminated;
            _device.Unavailable += Device_Unavailable;
            _device.DeviceDisconnected += Device_Disconnected;
            _deviceNameEntity.PropertyChanged += (s, e) =>
            {
                // Invoke waits until the notification has run; the null checks skip it when there
                // is no current application or dispatcher.
                Application.Current?.Dispatcher?.Invoke(new Action(() => RaisePropertyChanged(nameof(DeviceName))));
            };

            _modelName = _device.DeviceInfo.OemModelName;
            // Single throws unless the layout holds exactly one Muteall, so the view model cannot
            // be built without exactly one.
            _mutleyAll = device.Layout.UncategorizedEntities.OfType<Muteall>().Single();
            _mutleyAll.PropertyChanged += (s, ea) =>
            {
                SafeGuiInvoker.TryInvoke(() =>
                {
                    RaisePropertyChanged(nameof(MuteState));
                });
            };
        }

        private void Device_Unavailable(object? sender, EventArgs e)
        {
            SafeGuiInvoker.InvokeAsync(new Action(() =>
            {
                State = DeviceViewState.Unavailable;
            }));
        }

        private void Device_Disconnected(object? sender, DeviceDisconnectedEventArgs e)
        {
            SafeGuiInvoker.InvokeAsync(new Action(() =>
            {
                State = DeviceViewState.Unavailable;
            }));
        }

        /// <summary>
        /// A terminated device is shown as Busy, not Unavailable.
        /// </summary>
        private void Device_Terminated(object? sender, EventArgs e)
        {
            SafeGuiInvoker.InvokeAsync(new Action(() =>
            {
                State = DeviceViewState.Busy;
            }));
        }

        private void Device_Ready(object? sender, EventArgs e)
        {
            SafeGuiInvoker.InvokeAsync(new Action(() =>
            {
                State = DeviceViewState.Ready;
            }));
        }
    }
}
