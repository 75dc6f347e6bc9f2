/*
 * Mirrors one physical device's readiness, availability, synchronization progress, worst alarm and
 * formatted IP address as bindable properties. The constructor takes an initial snapshot and
 * subscribes to the device's events, and also to its synchronization events when the device
 * supports them. Most handlers push their changes onto the WPF dispatcher so bindings update on
 * the UI thread. The Ready handler builds the IpAddress text that DeviceComparer parses for IP
 * sorting. Dispose detaches all of these handlers, and dragging a preset over the device switches
 * on its presets view.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

using GongSolutions.Wpf.DragDrop;

using Prism.Events;

using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    internal sealed class PhysicalDeviceViewModel : DeviceViewModelBase, IDropTarget
    {
        private WorstAlarmReason _worstAlarmReason;

        private WorstAlarmSeverity _worstAlarmSeverity;

        /// <summary>
        /// Guards Dispose so that a second call does not detach the handlers again.
        /// </summary>
        private bool _isDisposed;

        private string _ipAddress;

        private bool _isSynchronizing;

        private int _syncProgress;

        private bool _isReady;

        private bool _isUnavailable;

        private IDeviceSynchronizable _syncInterface;

        private bool _showDevicePresets;

        private readonly ExportFactory<Ip4AddressLenientFormatterProvider> _ipFormatter;

        public PhysicalDeviceViewModel(IDevice device, IEventAggregator eventAggregator, ExportFactory<Ip4AddressLenientFormatterProvider> ipFormatter)
            : base(device, eventAggregator)
        {
            _ipFormatter = ipFormatter;
            Device.Ready += Device_Ready;
            Device.Terminated += Device_Terminated;
            Device.Unavailable += Device_Unavailable;
            Device.DeviceDisconnected += Device_Disconnected;

            // Alarm and availability are read once here; after that, only the events change them.
            _worstAlarmSeverity = device.WorstAlarmSeverity;
            _worstAlarmReason = device.WorstAlarmReason;
            Device.WorstAlarmEvent += WorstAlarmEvent;
            IsUnavailable = Device.IsUnavailable;

            _syncInterface = device as IDeviceSynchronizable;
            // A device without synchronization support returns here, so IsSynchronizing stays
            // false and SyncProgress stays 0 for its lifetime, and Dispose skips the sync
            // unsubscription.
            if (_syncInterface == null)
            {
                return;
            }

            // Reading the current state covers a synchronization that was already running before
            // this view model existed.
            IsSynchronizing = _syncInterface.IsSynchronizing;
            _syncInterface.Completed += SyncInterface_Completed;
            _syncInterface.ProgressChanged += SyncInterface_ProgressChanged;
            _syncInterface.Started += SyncInterface_Started;
            _syncInterface.Timeout += SyncInterface_Timeout;
        }

        public WorstAlarmSeverity WorstAlarmSeverity => _worstAlarmSeverity;

        public WorstAlarmReason WorstAlarmReason => _worstAlarmReason;

        public string IpAddress
        {
            get { return _ipAddress; }

            private set { SetProperty(ref _ipAddress, value); }
        }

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

        public int SyncProgress
        {
            get { return _syncProgress; }

            private set { SetProperty(ref _syncProgress, value); }
        }

        public bool IsReady
        {
            get { return _isReady; }

            private set { SetProperty(ref _isReady, value); }
        }

        public bool IsUnavailable
        {
            get { return _isUnavailable; }

            private set { SetProperty(ref _isUnavailable, value); }
        }

        public DevicePresetsViewModel DevicePresets { get; internal set; }

        public bool ShowDevicePresets
        {
            get { return _showDevicePresets; }

            private set { SetProperty(ref _showDevicePresets, value); }
        }

        private void SyncInterface_Timeout(object sender, EventArgs e)
        {
            // With no Application or dispatcher, the null-conditional calls skip the update
            // entirely. A timeout clears the flag but leaves SyncProgress at its last value.
            _ = System.Windows.Application.Current?.Dispatcher?.Invoke(() => IsSynchronizing = false);
        }

        private void SyncInterface_Started(object sender, EventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
            {
                // Progress resets before the flag is raised, so a new run never shows the previous
                // run's percentage.
                SyncProgress = 0;
                IsSynchronizing = true;
            });
        }

        private void SyncInterface_ProgressChanged(object sender, SyncProgressChangedEventArgs e)
        {
            _ = System.Windows.Application.Current?.Dispatcher?.Invoke(() => SyncProgress = e.Percentage);
        }

        private void SyncInterface_Completed(object sender, EventArgs e)
        {
            // Completed sets progress to 100 and clears IsSynchronizing.
            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
            {
                SyncProgress = 100;
                IsSynchronizing = false;
            });
        }

        private void Device_Unavailable(object sender, EventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
            {
                // Unavailable and disconnected lead to the same state, and unlike Terminated
                // neither touches IsSynchronizing.
                IsReady = false;
                IsUnavailable = true;
            });
        }

        private void Device_Disconnected(object sender, DeviceDisconnectedEventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
            {
                IsReady = false;
                IsUnavailable = true;
            });
        }

        private void Device_Terminated(object sender, EventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
            {
                IsReady = false;
                IsUnavailable = true;
                IsSynchronizing = false;
            });
        }

        private void Device_Ready(object sender, EventArgs e)
        {
            // Only the flags go through the dispatcher; the address lookup and formatting below
            // run on the thread that raised Ready.
            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
            {
                IsReady = true;
                IsUnavailable = false;
            });

            // Single requires exactly one CurrentIp entity in the layout and throws otherwise,
            // while a missing SubnetCidr leaves cidr null.
            var currentIpValue = Device.Layout.UncategorizedEntities.OfType<CurrentIp>().Single().Value;
            var subnet = Device.Layout.UncategorizedEntities.OfType<SubnetCidr>().FirstOrDefault();
            var cidr = subnet?.Value;
            var currentIp = string.Empty;

            // A formatter export is created for each Ready and disposed once the address is
            // formatted. A null CurrentIp value falls back to the connection address, which is
            // null for a connection that is not ITcpipConnection.
            using (var lease = _ipFormatter.CreateExport())
            {
                currentIp = currentIpValue == null
                    ? (Device.Connection as ITcpipConnection)?.Address.ToString()
                    : lease.Value.Format(currentIpValue);
            }

            SafeGuiInvoker.TryInvoke(() =>
                IpAddress = !cidr.HasValue
                    ? currentIp ?? ""
                    : $"{currentIp} /{cidr}", true);
        }

        public void DragOver(IDropInfo dropInfo)
        {
            // ShowDevicePresets only ever goes from false to true here, the first time preset or
            // preset-folder data is dragged over the device.
            if (!ShowDevicePresets
                && (dropInfo.Data is PresetDragDropDeviceFolderDataObject
                    || dropInfo.Data is PresetDragDropDataObject))
            {
                ShowDevicePresets = true;
            }

            // The device itself accepts no drop: the effects are None and the event stays marked
            // not handled, as in Drop.
            dropInfo.Effects = DragDropEffects.None;
            dropInfo.NotHandled = true;
        }

        public void Drop(IDropInfo dropInfo)
        {
            dropInfo.NotHandled = true;
        }

        private void WorstAlarmEvent(object sender, WorstAlarmEventArgs e)
        {
            // Alarm updates are written and announced on the raising thread, without the
            // dispatcher that the other handlers use.
            _worstAlarmSeverity = e.WorstAlarmSeverity;
            RaisePropertyChanged(nameof(WorstAlarmSeverity));
            _worstAlarmReason = e.AlarmReason;
            RaisePropertyChanged(nameof(WorstAlarmReason));
        }

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed on every call; only this class's unsubscription is
            // guarded by _isDisposed.
            base.Dispose(disposing);

            if (!_isDisposed)
            {
                // Handlers are removed only when disposing is true; a call with disposing false
                // just sets the flag.
                if (disposing)
                {
                    Device.Ready -= Device_Ready;
                    Device.Terminated -= Device_Terminated;
                    Device.Unavailable -= Device_Unavailable;
                    Device.DeviceDisconnected -= Device_Disconnected;
                    Device.WorstAlarmEvent -= WorstAlarmEvent;
                    if (_syncInterface != null)
                    {
                        _syncInterface.Completed -= SyncInterface_Completed;
                        _syncInterface.ProgressChanged -= SyncInterface_ProgressChanged;
                        _syncInterface.Started -= SyncInterface_Started;
                        _syncInterface.Timeout -= SyncInterface_Timeout;

                        _syncInterface = null;
                    }
                }

                _isDisposed = true;
            }
        }
    }
}
