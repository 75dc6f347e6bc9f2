/*
 * Base for device view models: wraps an IDevice and mirrors its lifecycle events into State. It
 * exposes the device name from the layout's DevName entity and the mute state from its single
 * Muteall entity. Each of these sources raises its own change notification, which is re-raised on
 * the GUI thread so bindings update there.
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
    internal abstract class DeviceViewModelBase
        : BindableBase
    {
        private bool _isSelected;
        private DeviceViewState _state;
        private readonly string _modelName;
        private Muteall _muteAll;
        private object _selectedItem;
        private readonly IDevice _device;
        private readonly IEventAggregator _eventAggregator;
        private readonly DevName _deviceNameEntity;

        public virtual IDevice Device => _device;
        public string DeviceName
        {
            get => _deviceNameEntity.Value;
            set => _deviceNameEntity.Value = value;
        }

        public DeviceViewState State
        {
            get => _state;
            // State has a private setter and is changed only by the four device event handlers
            // below.
            private set => SetProperty( ref _state, value );
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty( ref _isSelected, value );
            }
        }

        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty( ref _selectedItem, value );
            }
        }

        public string ModelName => _modelName;


        /// <summary>
        /// A true Muteall value maps to MuteAll; anything else maps to StandardMuteOff.
        /// </summary>
        public MuteState MuteState => 
            _muteAll.Value 
            ? MuteState.MuteAll
            : MuteState.StandardMuteOff;

        protected DeviceViewModelBase( IDevice device, IEventAggregator eventAggregator )
        {
            _device = device;
            _eventAggregator = eventAggregator;

            _deviceNameEntity = device.Layout.DeviceName;

            _device.Ready += Device_Ready;
            _device.Terminated += Device_Terminated;
            _device.Unavailable += Device_Unavailable;
            _device.DeviceDisconnected += Device_Disconnected;

            // Marshal the notification onto the dispatcher so consumers see
            // the change on the GUI thread.
            _deviceNameEntity.PropertyChanged += (s, e) =>
            {
                // The invoke is synchronous, and it does nothing when no Application or Dispatcher
                // exists.
                Application.Current?.Dispatcher?.Invoke( () =>
                    RaisePropertyChanged( nameof( DeviceName ) ) );
            };


            _modelName = _device.DeviceInfo.OemModelName;

            // Single throws unless the layout holds exactly one Muteall entity, so construction
            // fails otherwise.
            _muteAll = device.Layout.UncategorizedEntities.OfType<Muteall>()?.Single();

            _muteAll.PropertyChanged += (s, ea) =>
            {
                SafeGuiInvoker.TryInvoke( () => { RaisePropertyChanged( nameof( MuteState ) ); } );
            };
        }

        private void Device_Unavailable( object sender, EventArgs e )
        {
            // Both Unavailable and DeviceDisconnected map to the same Unavailable state.
            SafeGuiInvoker.InvokeAsync( () => { State = DeviceViewState.Unavailable; } );
        }

        private void Device_Disconnected( object sender, DeviceDisconnectedEventArgs e )
        {
            SafeGuiInvoker.InvokeAsync( () => { State = DeviceViewState.Unavailable; } );
        }

        private void Device_Terminated(object sender, EventArgs e)
        {
            // A terminated device is shown as Busy, not Unavailable.
            SafeGuiInvoker.InvokeAsync( () => { State = DeviceViewState.Busy; } );
        }

        private void Device_Ready(object sender, EventArgs e)
        {
            SafeGuiInvoker.InvokeAsync( () => { State = DeviceViewState.Ready; } );
        }
    }
}
