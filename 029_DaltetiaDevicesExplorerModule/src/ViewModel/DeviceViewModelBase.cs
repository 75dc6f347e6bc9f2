/*
 * Wraps one IDevice as a bindable WPF view model. The Device setter attaches to the device's
 * lifecycle and synchronization events and to its layout entities for name, rack location, rack
 * position and mute. The handlers pass each update onto the GUI thread through SafeGuiInvoker
 * before raising change notifications. Values flow both ways: edits to DeviceName and RackLocation
 * are written into the layout entities, entity changes flow back into the backing fields, and
 * equality checks keep a write from echoing back. Rack ids are reduced to two-digit text by
 * TryNormalizeDeviceId, and rack positions go through IRackPositionCoordinator before they are
 * stored. The class also acts as a drag source for moving devices, records connection and usage
 * analytics, and detaches the device, layout and provider handlers in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using CountlyAnalytics;
using GongSolutions.Wpf.DragDrop;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.IO;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    /// <summary>
    /// State starts as Busy in both constructors, and only the Device setter and the device and
    /// sync event handlers change it afterwards.
    /// </summary>
    internal abstract class DeviceViewModelBase : BindableBase, IDisposable, IDragSource
    {
        /// <summary>
        /// Takes the first run of one or two digits, so "Rack 7" yields "7" and "123" yields "12".
        /// </summary>
        private static readonly Regex FirstOneOrTwoDigits = new Regex(@"\d{1,2}", RegexOptions.Compiled);
        /// <summary>
        /// Matches each non-digit character, so replacing matches with an empty string keeps only
        /// the digits.
        /// </summary>
        private static readonly Regex AllNonDigits = new Regex(@"\D", RegexOptions.Compiled);

        private readonly IEventAggregator _eventAggregator;
        private readonly RackLocationNameMapProvider _rackLocationNameMapProvider;
        private readonly IRackPositionCoordinator _rackPositionCoordinator;

        private string _deviceName;
        private string _modelName;
        private IDevice _device;
        private int _syncProgress;
        private DevName _deviceNameEntity;
        private DeviceIdRackLocation _deviceIdRackLocationEntity;
        private DeviceIdRackPosition _deviceIdRackPositionEntity;
        private IDeviceSynchronizable _syncInterface;
        private bool _isSyncTimedOut;
        private DeviceViewState _state;
        private bool _isSelected;
        private bool _isDisposed;
        private Muteall _muteAll;
        /// <summary>
        /// Kept so the exact lambda attached to the mute entity can be detached again when the
        /// device changes or on dispose.
        /// </summary>
        private PropertyChangedEventHandler _muteAllPropertyChangedHandler;
        private DriveModuleDisplayChoice _displayChoice;
        private string _rackLocation;
        private string _rackPosition;
        private bool _isPendingNewRack;

        /// <summary>
        /// Reads the current display choice from the session and subscribes to display choice and
        /// rack name updates; Dispose removes both subscriptions. Only applicationSession is
        /// checked for null.
        /// </summary>
        protected DeviceViewModelBase(
            IEventAggregator eventAggregator,
            RackLocationNameMapProvider rackLocationNameMapProvider,
            IRackPositionCoordinator rackPositionCoordinator,
            ApplicationSession applicationSession)
        {
            if (applicationSession == null) throw new System.ArgumentNullException(nameof(applicationSession));
            _state = DeviceViewState.Busy;

            _eventAggregator = eventAggregator;
            _rackLocationNameMapProvider = rackLocationNameMapProvider;
            _rackPositionCoordinator = rackPositionCoordinator;

            _displayChoice = applicationSession.DriveModuleDisplayChoice;
            _eventAggregator.GetEvent<DriveModuleDisplayChoiceChangedEvent>().Subscribe(DriveModuleDisplayChoiceHandler);
            _rackLocationNameMapProvider.NamesUpdated += RackLocationDisplayNameUpdated;
        }

        /// <summary>
        /// Leaves the aggregator, name map provider and rack coordinator unset;
        /// RackLocationDisplayName then returns the raw RackLocation.
        /// </summary>
        public DeviceViewModelBase()
        {
            _state = DeviceViewState.Busy;
        }

        private void DriveModuleDisplayChoiceHandler(DriveModuleDisplayChoice choice)
        {
            DisplayChoice = choice;
        }

        /// <summary>
        /// A new name map can change the display name and, through the "00" check, both border
        /// thicknesses, so all three are raised again.
        /// </summary>
        private void RackLocationDisplayNameUpdated(object sender, Dictionary<string, string> e)
        {
            RaisePropertyChanged(nameof(RackLocationDisplayName));
            RaisePropertyChanged(nameof(DeviceBorderThickness));
            RaisePropertyChanged(nameof(RackBorderThickness));
        }

        public DeviceViewState State
        {
            get => _state;
            private set => SetProperty(ref _state, value);
        }

        public bool LogsSupported { get; internal set; }

        /// <summary>
        /// Raised by SetRackLocationFromDevice when a device-side value changes the stored
        /// location; direct assignments to RackLocation do not raise it.
        /// </summary>
        internal event EventHandler RackLocationReceived;

        /// <summary>
        /// Thickness text in left,top,right,bottom order: with no rack location, or one displayed
        /// as "00", the device gets a full border; otherwise its top edge is dropped. For example,
        /// RackLocation "03" with no mapped name displays "03" and gives "1,0,1,1".
        /// </summary>
        public string DeviceBorderThickness =>
            string.IsNullOrWhiteSpace(RackLocation) || RackLocationDisplayName == "00" ? "1" : "1,0,1,1";

        /// <summary>
        /// Uses the same condition as DeviceBorderThickness: "0,1,1,1" without a rack and "0,0,1,1"
        /// with one.
        /// </summary>
        public string RackBorderThickness =>
            string.IsNullOrWhiteSpace(RackLocation) || RackLocationDisplayName == "00" ? "0,1,1,1" : "0,0,1,1";

        /// <summary>
        /// SyncProgress starts at 0, so a new view model reports syncing until a Completed event
        /// sets it to 100.
        /// </summary>
        public bool IsSyncing => SyncProgress < 100;

        public int SyncProgress
        {
            get => _syncProgress;
            private set
            {
                // IsSyncing is raised only when the value crosses 100. Going from 40 to 60 raises
                // SyncProgress alone, while going from 99 to 100 raises both.
                var was = IsSyncing;
                if (SetProperty(ref _syncProgress, value) && IsSyncing != was)
                    RaisePropertyChanged(nameof(IsSyncing));
            }
        }

        public bool IsSyncTimedOut
        {
            get => _isSyncTimedOut;
            private set => SetProperty(ref _isSyncTimedOut, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty(ref _isSelected, value);
                // Raises MuteState on every assignment, even when SetProperty reports no change.
                RaisePropertyChanged(nameof(MuteState));
            }
        }

        public DriveModuleDisplayChoice DisplayChoice
        {
            get => _displayChoice;
            private set => SetProperty(ref _displayChoice, value);
        }

        public string DeviceName
        {
            get => _deviceName;
            set
            {
                // The layout entity is written only when the value actually changed;
                // DeviceNameChanged then sees an equal value and returns without raising again.
                if (SetProperty(ref _deviceName, value) && _deviceNameEntity != null) _deviceNameEntity.Value = value;
            }
        }

        /// <summary>
        /// Reduces free text to a two-digit id. Empty or whitespace input fails with an empty
        /// output.
        /// </summary>
        public static bool TryNormalizeDeviceId(string input, out string output)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                output = string.Empty;
                return false;
            }

            // Main path: the first one- or two-digit run is formatted with D2, so "Slot 3" gives
            // "03" and "A45B6" gives "45".
            var firstMatch = FirstOneOrTwoDigits.Match(input);
            if (firstMatch.Success && int.TryParse(firstMatch.Value, out var num))
            {
                output = num.ToString("D2");
                return true;
            }

            // Fallback when that parse fails: keep only the digit characters, and fail if none are
            // left.
            var digits = AllNonDigits.Replace(input, "");
            if (string.IsNullOrEmpty(digits))
            {
                output = string.Empty;
                return false;
            }

            // A single digit is left-padded, so "4" gives "04".
            if (digits.Length == 1)
            {
                output = digits.PadLeft(2, '0');
                return true;
            }

            // Longer runs keep their first two characters, which must parse as an int to succeed.
            var clamped = digits.Substring(0, 2);
            if (int.TryParse(clamped, out num))
            {
                output = num.ToString("D2");
                return true;
            }

            output = string.Empty;
            return false;
        }

        /// <summary>
        /// Formats the drop position with D2 and normalizes it back to an int, which keeps only its
        /// first two digits: 5 stays 5, 123 becomes 12, and -3 goes through "-03" to 3.
        /// RackLocation is assigned only when the coordinator accepts the position, and that setter
        /// normalizes rackLocation again.
        /// </summary>
        public bool TrySetRackLocationAndPosition(string rackLocation, int dropPosition)
        {
            var positionText = dropPosition.ToString("D2");

            if (!TryNormalizeDeviceId(positionText, out var normalizedPosition))
                return false;

            if (!int.TryParse(normalizedPosition, out var positionInt))
                return false;

            if (_rackPositionCoordinator.TrySetRackPosition(Device, rackLocation, positionInt))
            {
                RackLocation = rackLocation;
                return true;
            }

            return false;
        }

        public string RackLocation
        {
            get => _rackLocation;
            set
            {
                // Values without usable digits are ignored silently, so assigning an empty string
                // keeps the current location.
                if (!TryNormalizeDeviceId(value, out string normalizedValue)) return;
                // An equal normalized value stops here, leaving the entity and the dependent
                // properties untouched.
                if (!SetProperty(ref _rackLocation, normalizedValue)) return;

                if (_deviceIdRackLocationEntity != null)
                {
                    // The entity receives the two-digit id followed by ten '\0' characters, 12
                    // characters in total.
                    var raw = normalizedValue.PadRight(12, '\0');
                    _deviceIdRackLocationEntity.Value = raw;
                }

                // The display name and both border thicknesses are computed from RackLocation, so
                // they are raised together with it.
                RaisePropertyChanged(nameof(RackLocationDisplayName));
                RaisePropertyChanged(nameof(DeviceBorderThickness));
                RaisePropertyChanged(nameof(RackBorderThickness));
            }
        }

        public string RackLocationDisplayName
        {
            get
            {
                // The name map is optional; without a provider or a mapped name, the normalized id
                // is shown as it is.
                if (_rackLocationNameMapProvider != null && 
                    _rackLocationNameMapProvider.TryGetRackName(RackLocation, out var rackName))
                {
                    return rackName;
                }
                return RackLocation;
            }
        }

        public string RackPosition
        {
            get => _rackPosition;
            set
            {
                // Non-numeric text is ignored. A numeric value is stored only after
                // TrySetRackLocationAndPosition succeeds for the current RackLocation, and the
                // original text, not the normalized number, becomes _rackPosition.
                if (!int.TryParse(value, out _)) return;
                var candidate = value;
                if (!TrySetRackLocationAndPosition(RackLocation, int.Parse(candidate)))
                    return;
                SetProperty(ref _rackPosition, candidate);
            }
        }

        public bool IsPendingNewRack
        {
            get => _isPendingNewRack;
            set => SetProperty(ref _isPendingNewRack, value);
        }

        public string ModelName => _modelName;

        /// <summary>
        /// Reads as on only when the mute entity exists and its Value is true; a missing entity or
        /// a null value reads as off.
        /// </summary>
        public MuteState MuteState => _muteAll?.Value == true ? MuteState.StandardMuteOn : MuteState.StandardMuteOff;

        /// <summary>
        /// Assigning another device first detaches the previous device's lifecycle and sync
        /// handlers. It then attaches to the new device and reloads name, rack and mute state from
        /// its layout.
        /// </summary>
        public virtual IDevice Device
        {
            protected get => _device;
            set
            {
                if (_device != null)
                {
                    _device.Ready -= Device_Ready;
                    _device.Terminated -= Device_Terminated;
                    _device.Unavailable -= Device_Unavailable;
                    _device.DeviceDisconnected -= Device_Disconnected;
                }

                if (_deviceNameEntity != null) _deviceNameEntity.PropertyChanged -= DeviceNameChanged;

                if (_syncInterface != null)
                {
                    _syncInterface.Completed -= SyncInterface_Completed;
                    _syncInterface.ProgressChanged -= SyncInterface_ProgressChanged;
                    _syncInterface.Started -= SyncInterface_Started;
                    _syncInterface.Timeout -= SyncInterface_Timeout;
                }

                _device = value;

                // A blank OEM name becomes "Unspecified". With a debugger attached or debug mode
                // on, the model and interface numbers are appended.
                string modelName = string.IsNullOrWhiteSpace(_device.DeviceInfo.OemModelName) ? "Unspecified" : _device.DeviceInfo.OemModelName;
                _modelName = System.Diagnostics.Debugger.IsAttached || Daltetia.Session.CurrentSessionConfiguration.IsDebugMode  ? 
                    $"{modelName} / {_device.DeviceInfo.ModelNo} - {_device.DeviceInfo.InterfaceNo}" :
                    modelName;

                _device.Ready += Device_Ready;
                _device.Terminated += Device_Terminated;
                _device.Unavailable += Device_Unavailable;
                _device.DeviceDisconnected += Device_Disconnected;

                // A device that needs firmware starts in RequiresFirmwareUpdate, but a device that
                // is already synchronizing then overrides this with Ready.
                if (_device.RequiresFirmwareUpdate)
                {
                    State = DeviceViewState.RequiresFirmwareUpdate;
                }

                // Synchronization events come only from devices that implement
                // IDeviceSynchronizable; for other devices SyncProgress stays where it is.
                _syncInterface = _device as IDeviceSynchronizable;
                if (_syncInterface != null)
                {
                    if (_syncInterface.IsSynchronizing)
                    {
                        State = DeviceViewState.Ready;
                    }

                    _syncInterface.Completed += SyncInterface_Completed;
                    _syncInterface.ProgressChanged += SyncInterface_ProgressChanged;
                    _syncInterface.Started += SyncInterface_Started;
                    _syncInterface.Timeout += SyncInterface_Timeout;
                }

                if (_deviceNameEntity != null)
                    _deviceNameEntity.PropertyChanged -= DeviceNameChanged;

                if (_deviceIdRackPositionEntity != null)
                    _deviceIdRackPositionEntity.PropertyChanged -= DeviceRackPositionChanged;

                if (_deviceIdRackLocationEntity != null)
                    _deviceIdRackLocationEntity.PropertyChanged -= DeviceRackLocationChanged;

                // A blank stored name falls back to the name from DeviceInfo. This field and the
                // rack position below are assigned directly rather than through their property
                // setters.
                _deviceNameEntity = value.Layout?.DeviceName;
                if (_deviceNameEntity != null)
                {
                    _deviceName = string.IsNullOrWhiteSpace(_deviceNameEntity.Value)
                        ? Device.DeviceInfo.DeviceName
                        : _deviceNameEntity.Value;
                    _deviceNameEntity.PropertyChanged += DeviceNameChanged;
                }
                else
                {
                    _deviceName = Device.DeviceInfo.DeviceName;
                }

                // The position text is kept as stored, and a blank value becomes empty.
                _deviceIdRackPositionEntity = value.Layout?.RackPosition;
                if (_deviceIdRackPositionEntity != null)
                {
                    _rackPosition = string.IsNullOrWhiteSpace(_deviceIdRackPositionEntity.Value)
                        ? string.Empty
                        : _deviceIdRackPositionEntity.Value;
                    _deviceIdRackPositionEntity.PropertyChanged += DeviceRackPositionChanged;
                }

                // The entity field is assigned before SetRackLocationFromDevice, so the
                // RackLocation setter writes the normalized, padded value back to the entity when
                // it differs. The change handler is attached only afterwards.
                _deviceIdRackLocationEntity = value.Layout?.RackLocation;
                if (_deviceIdRackLocationEntity != null)
                {
                    SetRackLocationFromDevice(
                        string.IsNullOrWhiteSpace(_deviceIdRackLocationEntity.Value)
                            ? string.Empty
                            : _deviceIdRackLocationEntity.Value
                    );
                    _deviceIdRackLocationEntity.PropertyChanged += DeviceRackLocationChanged;
                }

                if ((_muteAll != null) && (_muteAllPropertyChangedHandler != null))
                {
                    _muteAll.PropertyChanged -= _muteAllPropertyChangedHandler;
                }

                // Single needs exactly one Muteall among the layout's uncategorized entities and
                // throws for zero or several. A null layout gives null, and mute then reads as
                // off.
                _muteAll = value.Layout?.UncategorizedEntities.OfType<Muteall>().Single();
                if (_muteAll != null)
                {
                    // The MuteState notification goes through SafeGuiInvoker.TryInvoke, like the
                    // other entity updates go through SafeGuiInvoker.
                    _muteAllPropertyChangedHandler = (s, ea) =>
                        SafeGuiInvoker.TryInvoke(() => { RaisePropertyChanged(nameof(MuteState)); });
                    _muteAll.PropertyChanged += _muteAllPropertyChangedHandler;
                }
            }
        }

        /// <summary>
        /// Runs on the GUI thread through SafeGuiInvoker. The entity value and the current field
        /// both pass through RackFormatter.NormalizeToTwoDigits; if the results match, nothing
        /// happens, which also absorbs the echo of a value this view model wrote. Otherwise the raw
        /// entity text is stored without consulting the coordinator.
        /// </summary>
        private void DeviceRackPositionChanged(object sender, PropertyChangedEventArgs e)
        {
            SafeGuiInvoker.InvokeAsync(() =>
            {
                string eventRackPosition = ((DeviceIdRackPosition)sender).Value;
                string eventPosition = RackFormatter.NormalizeToTwoDigits(eventRackPosition);
                string viewPosition = RackFormatter.NormalizeToTwoDigits(_rackPosition);

                if (viewPosition == eventPosition)
                    return;

                _rackPosition = eventRackPosition;
                RaisePropertyChanged(nameof(RackPosition));
            });
        }

        /// <summary>
        /// Uses the same echo check as the position handler. A differing value goes through
        /// SetRackLocationFromDevice, so it is normalized and may raise RackLocationReceived.
        /// </summary>
        private void DeviceRackLocationChanged(object sender, PropertyChangedEventArgs e)
        {
            SafeGuiInvoker.InvokeAsync(() =>
            {
                string eventRackLocation = ((DeviceIdRackLocation)sender).Value;
                string eventId = RackFormatter.NormalizeToTwoDigits(eventRackLocation);
                string viewId = RackFormatter.NormalizeToTwoDigits(_rackLocation);

                if (viewId == eventId)
                    return;

                SetRackLocationFromDevice(eventRackLocation);
            });
        }

        /// <summary>
        /// Compares the stored location before and after the RackLocation assignment, so the event
        /// fires only for a real change and not for a rejected or equal value.
        /// </summary>
        private void SetRackLocationFromDevice(string value)
        {
            var previousRackLocation = _rackLocation;
            RackLocation = value;
            if (previousRackLocation != _rackLocation)
            {
                RackLocationReceived?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A timeout marks the device Unavailable and sets IsSyncTimedOut. Started and
        /// ProgressChanged switch State back to Ready but never clear this flag.
        /// </summary>
        private void SyncInterface_Timeout(object sender, EventArgs e)
        {
            SafeGuiInvoker.InvokeAsync(() =>
            {
                IsSyncTimedOut = true;
                State = DeviceViewState.Unavailable;
            });
        }

        /// <summary>
        /// A new sync restarts progress at 0, so IsSyncing turns true again if a previous run had
        /// reached 100.
        /// </summary>
        private void SyncInterface_Started(object sender, EventArgs e)
        {
            SafeGuiInvoker.InvokeAsync(() =>
            {
                SyncProgress = 0;
                State = DeviceViewState.Ready;
            });
        }

        /// <summary>
        /// Each progress report also sets State to Ready, for example after a timeout had made it
        /// Unavailable.
        /// </summary>
        private void SyncInterface_ProgressChanged(object sender, SyncProgressChangedEventArgs e)
        {
            SafeGuiInvoker.InvokeAsyncUnsafe(() =>
            {
                SyncProgress = e.Percentage;
                State = DeviceViewState.Ready;
            });
        }

        /// <summary>
        /// Setting 100 ends IsSyncing, and State is left as it is.
        /// </summary>
        private void SyncInterface_Completed(object sender, EventArgs e)
        {
            SafeGuiInvoker.InvokeAsync(() => SyncProgress = 100);
        }

        /// <summary>
        /// Logs the handle in hex, switches to Unavailable on the GUI thread and records the event
        /// in Countly analytics through DeviceConnection.
        /// </summary>
        private void Device_Unavailable(object sender, EventArgs e)
        {
            Console.WriteLine($"Device_Unavailable {Device.DeviceInfo.DeviceHandle:x}");
            SafeGuiInvoker.InvokeAsync(() => { State = DeviceViewState.Unavailable; });

            DeviceConnection.RecordConnection(CountlyConnectionEvent.DeviceUnavailable, Device);
        }

        /// <summary>
        /// The log line takes the handle from the event arguments rather than from Device; the
        /// state change and analytics match Device_Unavailable.
        /// </summary>
        private void Device_Disconnected(object sender, DeviceDisconnectedEventArgs e)
        {
            Console.WriteLine($"Device_Disconnected {e.DeviceHandle:x}");
            SafeGuiInvoker.InvokeAsync(() => { State = DeviceViewState.Unavailable; });

            DeviceConnection.RecordConnection(CountlyConnectionEvent.DeviceDisconnected, Device);
        }

        /// <summary>
        /// Termination returns the view to Busy, the state both constructors start in.
        /// </summary>
        private void Device_Terminated(object sender, EventArgs e)
        {
            Console.WriteLine($"Device_Terminated {Device.DeviceInfo.DeviceHandle:x}");
            SafeGuiInvoker.InvokeAsync(() => { State = DeviceViewState.Busy; });

            DeviceConnection.RecordConnection(CountlyConnectionEvent.DeviceTerminated, Device);
        }

        /// <summary>
        /// Only the state changes here; no analytics event is recorded for Ready.
        /// </summary>
        private void Device_Ready(object sender, EventArgs e)
        {
            SafeGuiInvoker.InvokeAsync(() => { State = DeviceViewState.Ready; });
        }

        /// <summary>
        /// Echo guard: when the entity value equals the field, as it does after a DeviceName edit,
        /// no notification is raised. Otherwise the field takes the entity value.
        /// </summary>
        private void DeviceNameChanged(object sender, PropertyChangedEventArgs e)
        {
            SafeGuiInvoker.InvokeAsync(() =>
            {
                string eventRackPosition = ((DevName)sender).Value;

                if (_deviceName == eventRackPosition)
                    return;

                _deviceName = eventRackPosition;
                RaisePropertyChanged(nameof(DeviceName));
            });
        }

        /// <summary>
        /// The _isDisposed flag makes the managed detaching run once, and it runs only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Detaches the device, sync, name, rack and mute handlers that the Device setter
                    // attached.
                    if (_device != null)
                    {
                        _device.Ready -= Device_Ready;
                        _device.Terminated -= Device_Terminated;
                        _device.Unavailable -= Device_Unavailable;
                        _device.DeviceDisconnected -= Device_Disconnected;
                    }

                    if (_syncInterface != null)
                    {
                        _syncInterface.Completed -= SyncInterface_Completed;
                        _syncInterface.ProgressChanged -= SyncInterface_ProgressChanged;
                        _syncInterface.Started -= SyncInterface_Started;
                        _syncInterface.Timeout -= SyncInterface_Timeout;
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
                        _muteAllPropertyChangedHandler = null;
                    }
                    _rackLocationNameMapProvider.NamesUpdated -= RackLocationDisplayNameUpdated;
                }
                _isDisposed = true;
            }
            _eventAggregator.GetEvent<DriveModuleDisplayChoiceChangedEvent>().Unsubscribe(DriveModuleDisplayChoiceHandler);
            _isDisposed = true;
        }

        /// <summary>
        /// Calls Dispose(true) and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Publishes the current Device on the given Prism event.
        /// </summary>
        internal void PublishForDevice<T>(T eventPublisher) where T : PubSubEvent<IDevice>
        {
            eventPublisher.Publish(Device);
        }

        /// <summary>
        /// Two devices match when they share a DeviceHandle, not by reference.
        /// </summary>
        internal bool IsForDevice(IDevice device)
        {
            return Device.DeviceInfo.DeviceHandle == device.DeviceInfo.DeviceHandle;
        }

        /// <summary>
        /// Yields nothing when the device, its layout or its entity collection is null, so callers
        /// need no null checks.
        /// </summary>
        internal IEnumerable<T> UncategorizedEntities<T>()
        {
            return Device?.Layout?.UncategorizedEntities?.OfType<T>() ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// Detaches only from the first Blackbox entity, the same one StartObservingBlackBox
        /// attached to.
        /// </summary>
        internal void StopObservingBlackBox()
        {
            var blackboxEntity = UncategorizedEntities<Blackbox>().FirstOrDefault();
            if (blackboxEntity != null) blackboxEntity.PropertyChanged -= BlackBoxData_PropertyChanged;
        }

        /// <summary>
        /// Logs usage stats once straight away and then again on each change of the blackbox Value;
        /// pair each call with StopObservingBlackBox.
        /// </summary>
        internal void StartObservingBlackBox()
        {
            var blackboxEntity = UncategorizedEntities<Blackbox>().FirstOrDefault();
            if (blackboxEntity != null)
            {
                DeviceConnection.LogDeviceUsageStats(Device, blackboxEntity);
                blackboxEntity.PropertyChanged += BlackBoxData_PropertyChanged;
            }
        }

        private void BlackBoxData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property notifications from the entity are ignored.
            if (e.PropertyName == nameof(Data.Blackbox.Value))
            {
                var blackboxEntity = (Blackbox)sender;
                DeviceConnection.LogDeviceUsageStats(Device, blackboxEntity);
            }
        }

        /// <summary>
        /// Compares the two lists as sets of device handles, ignoring order and duplicates, so
        /// handles [1,1,2] and [2,1] count as equal.
        /// </summary>
        internal static bool ContainsSameDeviceHandles(IEnumerable<DeviceViewModelBase> a, IEnumerable<DeviceViewModelBase> b)
        {
            var leftHandles = a.Select(d => d.Device.DeviceInfo.DeviceHandle).ToHashSet();
            var rightHandles = b.Select(d => d.Device.DeviceInfo.DeviceHandle).ToHashSet();
            return leftHandles.SetEquals(rightHandles);
        }

        /// <summary>
        /// Publishes all devices, in the list's order, as one event.
        /// </summary>
        internal static void PublishForDevices(
            MultipleDevicesSelectedEvent multipleDeviceSelectedEvent,
            List<DeviceViewModelBase> vms)
        {
            var devices = vms.Select(vm => vm.Device).ToList();
            multipleDeviceSelectedEvent.Publish(devices);
        }

        /// <summary>
        /// Only a DeviceViewModelBase source is given Move and wrapped in DeviceDragData; other
        /// items leave the data unset.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            if (dragInfo.SourceItem is DeviceViewModelBase)
            {
                dragInfo.Effects = DragDropEffects.Move;
                dragInfo.Data = new DeviceDragData((DeviceViewModelBase)dragInfo.SourceItem);
            }
        }

        /// <summary>
        /// Every drag may start and is offered as a move.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            dragInfo.Effects = DragDropEffects.Move;
            return true;
        }

        public void Dropped(IDropInfo dropInfo) { }

        /// <summary>
        /// A drop that ends with no effect counts as failed, and the drag data restores the
        /// location it held before the drag.
        /// </summary>
        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
            if (operationResult == DragDropEffects.None && 
                dragInfo.Data is DeviceDragData data)
            {
                data.RestoreOriginalLocation();
            }
        }

        public void DragCancelled() { }

        /// <summary>
        /// Reports the exception through InsertExceptionEvent and returns false.
        /// </summary>
        public bool TryCatchOccurredException(Exception exception)
        {
            _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo()
            {
                Exception = exception,
                Details = "An exception occurred during a drag-and-drop operation.",
                Title = $"{nameof(DeviceViewModelBase)} DragDrop exception"
            });

            return false;
        }
    }
}
