/*
 * Mirrors a physical device's readiness, availability, synchronization progress and worst alarm
 * for the explorer UI. The constructor subscribes to device events and, if the device also
 * implements IDeviceSynchronizable, to its sync events. Most handlers marshal their property
 * changes onto the WPF dispatcher so bindings update on the UI thread. Dispose removes the ready,
 * terminated, unavailable and sync subscriptions once. Two commands and drag-over change
 * ShowDevicePresets, and the presets view model is attached separately through BindPresets.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

using Prism.Commands;

using GongSolutions.Wpf.DragDrop;
using System.Collections.Generic;
using Daltetia.IO;
using System.Windows;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    /// <summary>
    /// View model class representing 
    /// a physical <see cref="IDevice"/>, e.g. a <see cref="Mc2Device"/> object.
    /// </summary>
    internal sealed class PhysicalDeviceViewModel : DeviceViewModelBase, IDropTarget
    {
        #region fields

        /// <summary>
        /// Both alarm fields are seeded from the device in the constructor and are later replaced
        /// only by WorstAlarmEvent.
        /// </summary>
        private Daltetia.IO.WorstAlarmReason _worstAlarmReason;
        private Daltetia.IO.WorstAlarmSeverity _worstAlarmSeverity = Daltetia.IO.WorstAlarmSeverity.None;

        /// <summary>
        /// Guards Dispose so the handlers are removed at most once.
        /// </summary>
        private bool _isDisposed;
        private string _ipAddress;
        private bool _isSynchronizing;
        private int _syncProgress;
        private bool _isReady;
        private bool _isUnavailable;
        /// <summary>
        /// Null when the device does not implement IDeviceSynchronizable, and again after Dispose.
        /// </summary>
        private Daltetia.IO.IDeviceSynchronizable _syncInterface;
        private DelegateCommand _showDevicePresetsCommand;
        private DelegateCommand _closeDevicePresetsWindowCommand;
        private bool _showDevicePresets;

        #endregion //fields

        #region properties

        /// <summary>
        /// Gets the severity of the worst alarm.
        /// </summary>
        public Daltetia.IO.WorstAlarmSeverity WorstAlarmSeverity
        {
            // There is no setter; WorstAlarmEvent writes the field and raises the change itself.
            get => _worstAlarmSeverity;
        }

        /// <summary>
        /// Gets the reason of the worst alarm.
        /// </summary>
        public Daltetia.IO.WorstAlarmReason WorstAlarmReason
        {
            get => _worstAlarmReason;
        }


        /// <summary>
        /// Gets the IP address of the physical device.
        /// </summary>
        public string IpAddress
        {
            get
            {
                return _ipAddress;
            }
            private set
            {
                SetProperty(ref _ipAddress, value);
            }
        }

        /// <summary>
        /// Gets the value that indicates whether the physical device
        /// is being synchronized.
        /// </summary>
        public bool IsSynchronizing
        {
            get
            {
                return _isSynchronizing;
            }
            private set
            {
                SetProperty(ref _isSynchronizing, value);
            }
        }

        /// <summary>
        /// Gets the current progress of the synchronization process.
        /// </summary>
        public int SyncProgress
        {
            // Set to 0 on Started, to each reported percentage while running, and to 100 on
            // Completed; Timeout leaves the last value in place.
            get 
            {
                return _syncProgress;
            }
            private set
            {
                SetProperty(ref _syncProgress, value);
            }
        }

        /// <summary>
        /// Gets the value that indicates whether the device is ready
        /// for configuration changes.
        /// </summary>
        public bool IsReady
        {
            // Set true by Ready and false by Unavailable, Disconnected and Terminated. It starts
            // false because the constructor does not read it from the device.
            get
            {
                return _isReady;
            }
            private set
            {
                SetProperty(ref _isReady, value);
            }
        }
        /// <summary>
        /// Gets the value that indicates whether the device is unavailable
        /// </summary>
        public bool IsUnavailable
        {
            // Seeded from the device in the constructor; after that, each device event sets it
            // opposite to IsReady.
            get
            {
                return _isUnavailable;
            }
            private set
            {
                SetProperty(ref _isUnavailable, value);
            }
        }

        /// <summary>
        /// Toggles ShowDevicePresets on each execution.
        /// </summary>
        public System.Windows.Input.ICommand ShowDevicePresetsCommand
        {
            get => _showDevicePresetsCommand;
        }

        /// <summary>
        /// Only closes, so executing it while already closed changes nothing.
        /// </summary>
        public System.Windows.Input.ICommand CloseDevicePresetsWindowCommand
        {
            get => _closeDevicePresetsWindowCommand;
        }

        public bool ShowDevicePresets
        {
            get => _showDevicePresets;
            private set => SetProperty(ref _showDevicePresets, value);
        }

        /// <summary>
        /// Null until BindPresets is called.
        /// </summary>
        public DevicePresetsViewModel DevicePresets
        {
            get;
            private set;
        }

        #endregion //properties

        #region event handlers

        /// <summary>
        /// A timeout clears the flag but keeps SyncProgress at its last value.
        /// </summary>
        private void _syncInterface_Timeout(object sender, EventArgs e)
        {
            // application shutting down?
            System.Windows.Application.Current?.Dispatcher?.Invoke(
                () => this.IsSynchronizing = false);
        }

        /// <summary>
        /// Progress is reset before IsSynchronizing turns true, so listeners never see a new run
        /// flagged with the old run's percentage.
        /// </summary>
        private void _syncInterface_Started(object sender, EventArgs e)
        {
            // application shutting down?
            System.Windows.Application.Current?.Dispatcher?.Invoke(
                () => {
                    this.SyncProgress = 0; 
                    this.IsSynchronizing = true; 
                });
        }

        /// <summary>
        /// Invoke is synchronous, so the raising thread waits until the UI thread has applied the
        /// percentage. Nothing happens when there is no current application or dispatcher.
        /// </summary>
        private void _syncInterface_ProgressChanged(object sender, SyncProgressChangedEventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?
                .Invoke(() => this.SyncProgress = e.Percentage);
        }

        /// <summary>
        /// Completion pins progress at 100 and clears IsSynchronizing.
        /// </summary>
        private void _syncInterface_Completed(object sender, EventArgs e)
        {
            // application shutting down?
            System.Windows.Application.Current?.Dispatcher?.Invoke(
                () => {
                    this.SyncProgress = 100;
                    this.IsSynchronizing = false;
                });
        }

        /// <summary>
        /// Has the same effect as Device_Disconnected; neither touches IsSynchronizing.
        /// </summary>
        private void Device_Unavailable(object sender, EventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(
                () => {
                    this.IsReady = false;
                    this.IsUnavailable = true;
                });
        }

        private void Device_Disconnected(object sender, IO.DeviceDisconnectedEventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(
                () => {
                    IsReady = false;
                    IsUnavailable = true;
                });
        }

        /// <summary>
        /// Termination is the only device event that also clears IsSynchronizing.
        /// </summary>
        private void Device_Terminated(object sender, EventArgs e)
        {
            // application shutting down?
            System.Windows.Application.Current?.Dispatcher?.Invoke(
                () => 
                {
                    this.IsReady = false;
                    this.IsUnavailable = true;
                    this.IsSynchronizing = false;
                });
        }

        private void Device_Ready(object sender, EventArgs e)
        {
            // application shutting down?
            System.Windows.Application.Current?.Dispatcher?.Invoke(
                () => 
                { 
                    this.IsReady = true;
                    this.IsUnavailable = false;
                });
        }

        /// <summary>
        /// Alarm state and IsUnavailable are copied from the device once here. IsReady is not
        /// copied, so it stays false until the first Ready event.
        /// </summary>
        public PhysicalDeviceViewModel(IDevice device)
            : base(device)
        {
            Device.Ready += Device_Ready;
            Device.Terminated += Device_Terminated;
            Device.Unavailable += Device_Unavailable;
            Device.DeviceDisconnected += Device_Disconnected;
            _worstAlarmSeverity = device.WorstAlarmSeverity;
            _worstAlarmReason = device.WorstAlarmReason;
            Device.WorstAlarmEvent += WorstAlarmEvent;
            this.IsUnavailable = this.Device.IsUnavailable;
            _syncInterface = device as IDeviceSynchronizable;

            // The commands are built before the early return, so devices without a sync interface
            // still get working commands.
            _showDevicePresetsCommand = new DelegateCommand(() => {
                ShowDevicePresets = !ShowDevicePresets;
                RaisePropertyChanged(nameof(ShowDevicePresets));
            });           

            _closeDevicePresetsWindowCommand = new DelegateCommand(() => ShowDevicePresets = false);

            // Devices that do not implement IDeviceSynchronizable get no sync subscriptions, and
            // IsSynchronizing stays false.
            if (_syncInterface == null) return;

            // The current sync state is read here, so a sync already in progress shows as running
            // from the start.
            this.IsSynchronizing = _syncInterface.IsSynchronizing;
            _syncInterface.Completed += _syncInterface_Completed;
            _syncInterface.ProgressChanged += _syncInterface_ProgressChanged;
            _syncInterface.Started += _syncInterface_Started;
            _syncInterface.Timeout += _syncInterface_Timeout;
        }
        
        #endregion //event handlers

        /// <summary>
        /// Runs its body only on the first call; later calls return without touching the device.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(!_isDisposed)
            {
                Device.Ready -= Device_Ready;
                Device.Terminated -= Device_Terminated;
                Device.Unavailable -= Device_Unavailable;

                if( this._syncInterface != null)
                {
                    this._syncInterface.Completed -= _syncInterface_Completed;
                    this._syncInterface.ProgressChanged -= _syncInterface_ProgressChanged;
                    this._syncInterface.Started -= _syncInterface_Started;
                    this._syncInterface.Timeout -= _syncInterface_Timeout;
                    this._syncInterface = null;
                }

                _isDisposed = true;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
            Dispose(true);
        }

        public void BindPresets(DevicePresetsViewModel presetVm)
        {
            DevicePresets = presetVm;
        }

        #region drag/drop interface implementation


        /// <summary>
        /// Opens the presets view when a preset, or a collection of presets, is dragged over this
        /// item while the view is closed; other data types change nothing. The item shows no drop
        /// effect and leaves the drag unhandled, so opening the view is its only effect.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (!ShowDevicePresets)
            {
                if(dropInfo.Data is IEnumerable<Host.Infrastructure.PresetDragDropDataObject> || dropInfo.Data is Host.Infrastructure.PresetDragDropDataObject)
                {
                    ShowDevicePresets = true;
                }
            }

            dropInfo.Effects = DragDropEffects.None;
            dropInfo.NotHandled = true;
        }

        /// <summary>
        /// Drops on this item are never consumed.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            dropInfo.NotHandled = true;
        }

        #endregion

        /// <summary>
        /// Unlike the other handlers, this writes the fields directly and announces each change
        /// itself, severity first, then reason.
        /// </summary>
        private void WorstAlarmEvent(object sender, IO.WorstAlarmEventArgs e)
        {
            _worstAlarmSeverity = e.WorstAlarmSeverity;
            RaisePropertyChanged(nameof(WorstAlarmSeverity));

            _worstAlarmReason = e.AlarmReason;
            RaisePropertyChanged(nameof(WorstAlarmReason));
        }

    }
}
