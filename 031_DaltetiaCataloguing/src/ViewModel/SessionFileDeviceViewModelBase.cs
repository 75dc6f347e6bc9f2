/*
 * Wraps one IDevice for the session-file views and keeps its connection state, sync progress,
 * name, rack location, rack position and mute state in bindable form. Assigning Device is the
 * central step. It detaches every handler from the previous device, its sync interface and its
 * layout entities. It then attaches to the new ones and seeds the name, rack and model fields and
 * the Muteall entity. After that, device and sync events drive State and SyncProgress on the WPF
 * dispatcher. Entity PropertyChanged events copy outside edits into the fields. Edits made through
 * the properties flow back to the entities, or, for rack position, through the rack position
 * coordinator. Dispose removes the same handlers once. The class also acts as drag source and drop
 * target for swapping rack data between device and file view models.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using GongSolutions.Wpf.DragDrop;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;

namespace Daltetia.Cataloguing.ViewModel
{
    /// <summary>
    /// Common baseclass for session file device view model module-specific DeviceViewModel.
    /// Provides common functionality for tracking and displaying device connection state,
    /// synchronization observation, muting status, and firmware update requirements.
    /// </summary>
    public abstract class SessionFileDeviceViewModelBase : BindableBase, IDisposable, IDragSource, IDropTarget
    {
        private IEventAggregator                _eventAggregator;
        private IDeviceSessionProvider          _deviceCloneService;
        private IRackPositionCoordinator        _rackPositionCoordinator;
        private string                          _deviceName;
        /// <summary>
        /// Fallback values, returned by the getters only while no layout entity is attached; they
        /// start empty, not null.
        /// </summary>
        private string                          _rackLocation           = string.Empty;
        private string                          _rackPosition           = string.Empty;
        private string                          _modelName;
        private IDevice                         _device;
        private int                             _syncProgress;
        private DevName                         _deviceNameEntity;
        private DeviceIdRackLocation            _deviceIdRackLocationEntity;
        private DeviceIdRackPosition            _deviceIdRackPositionEntity;
        /// <summary>
        /// Non-null only when the assigned device also implements IDeviceSynchronizable.
        /// </summary>
        private IDeviceSynchronizable           _syncInterface;
        private bool                            _isSyncTimedOut;
        private DeviceViewState                 _state;
        private bool                            _isSelected;
        private bool                            _isDisposed;
        private Muteall                         _muteAll;
        /// <summary>
        /// The lambda instance is kept so that exactly this delegate can be removed later; a newly
        /// written lambda would not match on removal.
        /// </summary>
        private PropertyChangedEventHandler     _muteAllPropertyChangedHandler;
        private bool _isVirtualDevice;

        #region Constructor

        [ImportingConstructor]
        public SessionFileDeviceViewModelBase(IDeviceSessionProvider deviceCloneService,
                                              IEventAggregator eventAggregator,
                                              IRackPositionCoordinator rackPositionCoordinator)
        {
            // A new view model shows Busy until the Device setter or a device event moves the
            // state.
            _state                      = DeviceViewState.Busy;
            _eventAggregator            = eventAggregator;
            _deviceCloneService         = deviceCloneService;
            _rackPositionCoordinator    = rackPositionCoordinator;
        }

        #endregion

        #region Public Properties

        public bool IsVirtual
        {
            get => _isVirtualDevice;
            internal set => SetProperty(ref _isVirtualDevice, value);
        }

        /// <summary>
        /// Provides a data binding friendly view of the device's Ready status.
        /// </summary>
        public DeviceViewState State
        {
            get => _state;
            private set
            {
                // IsDeviceReady is derived from State, so its notification is raised only when
                // State actually changes.
                if (SetProperty(ref _state, value)) RaisePropertyChanged("IsDeviceReady");
            }
        }

        public bool IsDeviceReady
        {
            // False before any device is assigned, even if State is Ready.
            get => _device != null && State == DeviceViewState.Ready;
        }

        /// <summary>
        /// Sync progress reported as percent value (0..100).
        /// </summary>
        public int SyncProgress
        {
            get => _syncProgress;
            private set => SetProperty(ref _syncProgress, value);
        }

        /// <summary>
        /// Indicates that a sync operation timed out.
        /// </summary>
        public bool IsSyncTimedOut
        {
            get => _isSyncTimedOut;
            private set => SetProperty(ref _isSyncTimedOut, value);
        }

        /// <summary>
        /// Gets or sets the device name.  Setting this will automatically set the database value for DeviceName also.
        /// </summary>
        public string DeviceName
        {
            get => _deviceName;
            set
            {
                // The entity is written only when the value changed. If the entity then raises
                // PropertyChanged, DeviceNameChanged finds the same name and stops, so the two do
                // not loop.
                if (SetProperty(ref _deviceName, value))
                    if (_deviceNameEntity != null) _deviceNameEntity.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the rack location.  Setting this will automatically set the database value for RackLocation also.
        /// </summary>
        public string RackLocation
        {
            // Reads the entity value first, stripped of its NUL padding and trimmed as the Device
            // setter keeps it; the backing field is used only when no entity is attached.
            get => _deviceIdRackLocationEntity?.Value?.Replace("\0", "").Trim() ?? _rackLocation;
            set
            {
                // The entity stores the location NUL-padded to 12 characters, so "A1" is followed
                // by ten NULs; PadRight never shortens longer text.
                if (SetProperty(ref _rackLocation, value))
                    if (_deviceIdRackLocationEntity != null)
                        _deviceIdRackLocationEntity.Value = value.PadRight(12, '\0');
            }
        }

        /// <summary>
        /// Gets or sets the rack position.  Setting this asks the rack position coordinator to apply the new position.
        /// </summary>
        public string RackPosition
        {
            // Unlike RackLocation, the entity value is returned as stored, without NUL stripping
            // or trimming.
            get => _deviceIdRackPositionEntity?.Value ?? _rackPosition;
            set
            {
                // Input that does not parse as an int after normalising is ignored with no
                // notification. The coordinator gets the parsed number, and the field keeps the
                // raw input only if the coordinator accepts it.
                string normalizedRackPosition = RackFormatter.NormalizeToTwoDigits(value);
                if (!int.TryParse(normalizedRackPosition, out int nextRackPosition))
                    return;

                // The backing field is passed rather than the getter, so this uses the
                // NUL-stripped location that the Device setter and DeviceRackLocationChanged keep.
                if (_rackPositionCoordinator.TrySetRackPosition(Device, _rackLocation, nextRackPosition))
                    SetProperty(ref _rackPosition, value);
            }
        }

        /// <summary>
        /// Gets the model name
        /// </summary>
        public string ModelName => _modelName;

        public MuteState MuteState
        {
            // Reads as StandardMuteOff until a Device with a Muteall entity has been assigned.
            get => _muteAll?.Value == true ? MuteState.MuteAll : MuteState.StandardMuteOff;
        }

        /// <summary>
        /// The device.
        /// </summary>
        public virtual IDevice Device
        {
            get => _device;
            set
            {
                // Handlers are taken off the old device first so its later events no longer change
                // this view model's state.
                if (_device != null)
                {
                    _device.Ready                   -= Device_Ready;
                    _device.Terminated              -= Device_Terminated;
                    _device.Unavailable             -= Device_Unavailable;
                    _device.DeviceDisconnected      -= Device_Disconnected;
                }

                if (_deviceNameEntity != null)
                {
                    _deviceNameEntity.PropertyChanged -= DeviceNameChanged;
                }

                if (_syncInterface != null)
                {
                    _syncInterface.Completed        -= SyncInterface_Completed;
                    _syncInterface.ProgressChanged  -= SyncInterface_ProgressChanged;
                    _syncInterface.Started          -= SyncInterface_Started;
                    _syncInterface.Timeout          -= SyncInterface_Timeout;
                }

                // The value must not be null; it, its DeviceInfo and its Layout are dereferenced
                // below.
                _device = value;

                var modelName           = string.IsNullOrWhiteSpace(_device.DeviceInfo.OemModelName) ? "Unspecified" : _device.DeviceInfo.OemModelName;
                // Example: OEM name "X", ModelNo 3 and InterfaceNo 1 show "X / 3 - 1" when a
                // debugger is attached or debug mode is on, otherwise "X". A blank OEM name shows
                // "Unspecified". The field is written directly, so no notification is raised.
                _modelName              = System.Diagnostics.Debugger.IsAttached ||
                                          Daltetia.Session.CurrentSessionConfiguration.IsDebugMode
                                             ? $"{modelName} / {_device.DeviceInfo.ModelNo} - {_device.DeviceInfo.InterfaceNo}"
                                             : modelName;
                _device.Ready                   += Device_Ready;
                _device.Terminated              += Device_Terminated;
                _device.Unavailable             += Device_Unavailable;
                _device.DeviceDisconnected      += Device_Disconnected;

                // State is otherwise left as it was, which is Busy on a fresh instance, until a
                // device event arrives.
                if (_device.RequiresFirmwareUpdate)
                {
                    State = DeviceViewState.RequiresFirmwareUpdate;
                }

                _syncInterface = value as IDeviceSynchronizable;
                
                if (_syncInterface != null)
                {
                    // This check runs after the firmware check, so a device that is already
                    // synchronizing shows Synchronising instead.
                    if (_syncInterface.IsSynchronizing)
                    {
                        State = DeviceViewState.Synchronising;
                    }

                    _syncInterface.Completed        += SyncInterface_Completed;
                    _syncInterface.ProgressChanged  += SyncInterface_ProgressChanged;
                    _syncInterface.Started          += SyncInterface_Started;
                    _syncInterface.Timeout          += SyncInterface_Timeout;
                }

                // Removes the rack handlers from the previous device's entities before the fields
                // are pointed at the new ones.
                if (_deviceNameEntity != null)
                {
                    _deviceNameEntity.PropertyChanged -= DeviceNameChanged;
                }
                if (_deviceIdRackPositionEntity != null)
                {
                    _deviceIdRackPositionEntity.PropertyChanged -= DeviceRackPositionChanged;
                }

                if (_deviceIdRackLocationEntity != null)
                {
                    _deviceIdRackLocationEntity.PropertyChanged -= DeviceRackLocationChanged;
                }

                // The fields below are written directly, so no DeviceName, RackPosition or
                // RackLocation notification is raised here. When an entity is missing, the
                // previous value stays in its field.
                _deviceNameEntity = value.Layout.DeviceName;
                if (_deviceNameEntity != null)
                {
                    // A blank stored name falls back to the name in DeviceInfo.
                    _deviceName = string.IsNullOrWhiteSpace(_deviceNameEntity.Value) ? Device.DeviceInfo.DeviceName : _deviceNameEntity.Value;
                    _deviceNameEntity.PropertyChanged += DeviceNameChanged;
                }

                _deviceIdRackPositionEntity = value.Layout.RackPosition;
                if (_deviceIdRackPositionEntity != null)
                {
                    _rackPosition = string.IsNullOrWhiteSpace(_deviceIdRackPositionEntity.Value) ? string.Empty : _deviceIdRackPositionEntity.Value;
                    _deviceIdRackPositionEntity.PropertyChanged += DeviceRackPositionChanged;
                }

                _deviceIdRackLocationEntity = value.Layout.RackLocation;
                if (_deviceIdRackLocationEntity != null)
                {
                    // For example, "A1" followed by ten NULs becomes "A1".
                    _rackLocation = string.IsNullOrWhiteSpace(_deviceIdRackLocationEntity.Value) ? string.Empty : _deviceIdRackLocationEntity.Value.Replace("\0", "").Trim();
                    _deviceIdRackLocationEntity.PropertyChanged += DeviceRackLocationChanged;
                }

                if (_muteAll != null && _muteAllPropertyChangedHandler != null)
                    _muteAll.PropertyChanged -= _muteAllPropertyChangedHandler;

                // SingleOrDefault throws on more than one Muteall entity; with none, MuteState
                // stays StandardMuteOff.
                _muteAll = value.Layout.UncategorizedEntities.
                             OfType<Muteall>().
                             SingleOrDefault();
                _muteAllPropertyChangedHandler = (s, ea) =>
                {
                    SafeGuiInvoker.TryInvoke(() =>
                    {
                        RaisePropertyChanged("MuteState");
                    });
                };

                if (_muteAll != null)
                    _muteAll.PropertyChanged += _muteAllPropertyChangedHandler;
            }
        }


        #endregion



        #region Event Handlers

        private void DeviceRackPositionChanged(object sender, PropertyChangedEventArgs e)
        {
            // BeginInvoke queues the update without blocking the raising thread; without a current
            // Application, the update is dropped.
            System.Windows.Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                string entityRackPosition = ((DeviceIdRackPosition)sender).Value;
                string nextRackPosition = RackFormatter.NormalizeToTwoDigits(entityRackPosition);
                string currentRackPosition = RackFormatter.NormalizeToTwoDigits(_rackPosition);
                // Values that are equal after NormalizeToTwoDigits count as unchanged, so no
                // notification is raised.
                if (string.Equals(currentRackPosition, nextRackPosition, StringComparison.Ordinal))
                    return;

                // The raw entity value is stored, not the normalised form used for the comparison.
                _rackPosition = entityRackPosition;
                RaisePropertyChanged("RackPosition");
            }));
        }

        private void DeviceRackLocationChanged(object sender, PropertyChangedEventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                string entityRackLocation = ((DeviceIdRackLocation)sender).Value;
                string nextRackLocation = RackFormatter.NormalizeToTwoDigits(entityRackLocation);
                string currentRackLocation = RackFormatter.NormalizeToTwoDigits(_rackLocation);
                if (string.Equals(currentRackLocation, nextRackLocation, StringComparison.Ordinal))
                    return;

                // Comparison uses the normalised text, but the stored value is the NUL-stripped,
                // trimmed form used by the getter and the RackPosition setter.
                _rackLocation = entityRackLocation?.Replace("\0", "").Trim() ?? string.Empty;
                RaisePropertyChanged("RackLocation");
            }));
        }

        private void SyncInterface_Timeout(object sender, EventArgs e)
        {
            // Invoke blocks the raising thread until the UI thread has run the update, unlike the
            // rack handlers' BeginInvoke.
            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                IsSyncTimedOut = true;
                State = DeviceViewState.Unavailable;
            }));
        }

        private void SyncInterface_Started(object sender, EventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                // The bar is reset to 0 at each start, so a previous run's 100 does not show.
                SyncProgress    = 0;
                State           = DeviceViewState.Synchronising;
            }));
        }

        private void SyncInterface_ProgressChanged(object sender, SyncProgressChangedEventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                // Every report also forces Synchronising, so any other state set between reports
                // is replaced by the next report.
                SyncProgress    = e.Percentage;
                State           = DeviceViewState.Synchronising;
            }));

        }

        private void SyncInterface_Completed(object sender, EventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                // Only the progress changes; State stays Synchronising until a Ready, Unavailable,
                // Disconnected or Terminated event moves it.
                SyncProgress = 100;
            }));
        }

        private void Device_Unavailable(object sender, EventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                State = DeviceViewState.Unavailable;
            }));
        }

        private void Device_Disconnected(object sender, DeviceDisconnectedEventArgs e)
        {
            // A disconnect is shown the same way as Unavailable.
            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                State = DeviceViewState.Unavailable;
            }));
        }

        private void Device_Terminated(object sender, EventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                // Terminated returns the view to Busy, the same state as before any device was
                // assigned.
                State = DeviceViewState.Busy;
            }));
        }

        private void Device_Ready(object sender, EventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                State = DeviceViewState.Ready;
            }));
        }

        private void DeviceNameChanged(object sender, PropertyChangedEventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                string deviceName = ((DevName)sender).Value;
                // Stops when the change came from the DeviceName setter, which already set the
                // field and raised the notification.
                if (_deviceName == deviceName)
                    return;

                _deviceName = deviceName;
                RaisePropertyChanged("DeviceName");
            }));
        }

        #endregion

        #region Disposal

        /// <summary>
        /// The disposing flag is not checked here, so handlers are removed either way; the
        /// _isDisposed guard makes any later call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (_device != null)
            {
                _device.Ready               -= Device_Ready;
                _device.Terminated          -= Device_Terminated;
                _device.Unavailable         -= Device_Unavailable;
                _device.DeviceDisconnected  -= Device_Disconnected;
            }

            if (_syncInterface != null)
            {
                _syncInterface.Completed        -= SyncInterface_Completed;
                _syncInterface.ProgressChanged  -= SyncInterface_ProgressChanged;
                _syncInterface.Started          -= SyncInterface_Started;
                _syncInterface.Timeout          -= SyncInterface_Timeout;
            }

            if (_deviceNameEntity != null)
            {
                _deviceNameEntity.PropertyChanged -= DeviceNameChanged;
            }

            if (_deviceIdRackPositionEntity != null)
                _deviceIdRackPositionEntity.PropertyChanged -= DeviceRackPositionChanged;

            if (_deviceIdRackLocationEntity != null)
                _deviceIdRackLocationEntity.PropertyChanged -= DeviceRackLocationChanged;

            if (_muteAll != null && _muteAllPropertyChangedHandler != null)
            {
                _muteAll.PropertyChanged -= _muteAllPropertyChangedHandler;
                // Only this handler reference is cleared; the entity and device references are
                // kept.
                _muteAllPropertyChangedHandler = null;
            }

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region Drag & Drop
        public void StartDrag(IDragInfo dragInfo)
        {
            

            // Drag data is supplied only when the source item is a MatchStatusViewModel, and it
            // carries that item's LiveInfo. CanStartDrag below accepts every drag.
            if (dragInfo.SourceItem is MatchStatusViewModel source)
            {
                dragInfo.Effects    = System.Windows.DragDropEffects.Move;
                dragInfo.Data       = source.LiveInfo;
            }
        }

        public bool CanStartDrag(IDragInfo dragInfo)
        {
            dragInfo.Effects = System.Windows.DragDropEffects.Move;

            return true;
        }

        public void Dropped(IDropInfo dropInfo)
        {
        }

        public void DragDropOperationFinished(System.Windows.DragDropEffects operationResult, IDragInfo dragInfo)
        {

        }

        public void DragCancelled()
        {

        }

        public bool TryCatchOccurredException(Exception exception)
        {
            // Returning false leaves exceptions raised during drag and drop unhandled here.
            return false;
        }

        // Dropping enter.
        public void DragEnter(IDropInfo dropInfo)
        {
            // Only device and file view models get the Move effect; other data keeps the effect
            // the library set.
            if (dropInfo.Data is SessionFileDeviceViewModelBase || 
                dropInfo.Data is SessionFileFileViewModelBase)
                dropInfo.Effects = System.Windows.DragDropEffects.Move;
        }

        // Dropping leave.
        public void DragLeave(IDropInfo dropInfo)
        {

        }

        // Dropping hover.
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is SessionFileDeviceViewModelBase || 
                dropInfo.Data is SessionFileFileViewModelBase)
            {
                dropInfo.Effects                = System.Windows.DragDropEffects.Move;
                dropInfo.DropTargetAdorner      = DropTargetAdorners.Highlight;
                dropInfo.Data                   = dropInfo.Data;
            }
        }

        // Perform dropping.
        public void Drop(IDropInfo dropInfo)
        {
            // Dropping a device onto this one copies this device's rack location and position to
            // the dragged device. Dropping a file copies the file's source location and position
            // onto this device. The location is set first in both cases because the RackPosition
            // setter passes the stored location to the coordinator.
            if (dropInfo.Data is SessionFileDeviceViewModelBase source)
            {
                source.RackLocation = RackLocation;
                source.RackPosition = RackPosition;
            }
            else if (dropInfo.Data is SessionFileFileViewModelBase sessionFileSource)
            {
                RackLocation = sessionFileSource.SourceInfo.RackLocation;
                RackPosition = sessionFileSource.SourceInfo.RackPosition;
            }
        }
        #endregion

    }
}
