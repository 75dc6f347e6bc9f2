/*
 * Tracks busy state and the selected device's availability for the tune drive module workspace.
 * The shared WorkspaceViewModel exposes child view models and a start command, and that command
 * subscribes to selection events and navigates the workspace regions once. Single-channel
 * selections attach disconnect and ready handlers to one device, which drive DeviceUnavailable;
 * multi-selection or no selection detaches that device. A shared CrossViewModelReadyBusyObserver
 * counts busy and ready calls per registered view, raising Busy at once and Ready through a timer,
 * and the workspace turns those into IsBusy. Views must call Register before ViewBusy or
 * ViewReady.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Daltetia.Data;
using Daltetia.Device.Logs;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.Session;
using System.Windows.Threading;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    [Export(typeof(WorkspaceViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class WorkspaceViewModel : BindableBase
    {
        /// <summary>
        /// Its can-execute check reads _started, so StartCommand reports itself executable only
        /// until StartUp has run to the end.
        /// </summary>
        private readonly DelegateCommand _startCommand;
        private bool _started;
        private readonly CrossViewModelReadyBusyObserver _busyIndicator;
        private bool _isBusy;
        /// <summary>
        /// The only device whose DeviceDisconnected and Ready handlers are attached, or null when
        /// none is; at most one device is hooked at a time.
        /// </summary>
        private IDevice currentSelectedDevice;
        private bool _deviceUnavailable;

        InputChannelSelectedEvent _intputChannelSelectedEvent;
        OutputChannelSelectedEvent _outputChannelSelectedEvent;
        ShowAllChannelsEvent _shallAllChannelsEvent;

        private readonly IRegionManager _regions;
        private readonly IEventAggregator _eventAggregator;

        [ImportingConstructor]
        public WorkspaceViewModel(
            TuneViewGridSplitterPlacementProvider session,
            DriveModuleViewModel driveModule, 
            EqViewModel eqGraphs,
            ChannelLogsViewModel channelLogs,
            ToolbarViewModel toolbar,
            CrossViewModelReadyBusyObserver busyIndicator,
            IRegionManager regions,
            IEventAggregator eventAggregator)
        {
            Session = session;
            DriveModule = driveModule;
            EqGraphs = eqGraphs;
            ChannelLogs = channelLogs;
            _eventAggregator = eventAggregator;
            _regions = regions;
            _busyIndicator = busyIndicator;
            // Both handlers stay attached for the life of this shared part and just copy the
            // observer's last signal into IsBusy.
            _busyIndicator.Ready += (s, e) => IsBusy = false;
            _busyIndicator.Busy += (s, e) => IsBusy = true;

            Toolbar = toolbar;

            _startCommand = new DelegateCommand(StartUp, () => !_started);
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            internal set { SetProperty(ref _isBusy, value); }
        }

        public ICommand StartCommand
        {
            get { return _startCommand; }
        }

        public ChannelLogsViewModel ChannelLogs { get; }
        public EqViewModel EqGraphs { get; }
        public DriveModuleViewModel DriveModule { get; }
        public TuneViewGridSplitterPlacementProvider Session { get; }

        private void StartUp()
        {
            // Repeat runs return here, so event subscriptions are never added twice.
            if (_started) return;

            _shallAllChannelsEvent = _eventAggregator
                .GetEvent<ShowAllChannelsEvent>();
            // Show-all and single input or output channel selections all pass their source device
            // to SetupDeviceEvents, which re-points the availability tracking.
            _shallAllChannelsEvent.Subscribe(p => { this.SetupDeviceEvents(p.SourceDevice); });

            _intputChannelSelectedEvent = _eventAggregator
                .GetEvent<InputChannelSelectedEvent>();
            _intputChannelSelectedEvent.Subscribe(p =>
            {
                this.SetupDeviceEvents(p.Module.SourceDevice);
            });

            _outputChannelSelectedEvent = _eventAggregator
                .GetEvent<OutputChannelSelectedEvent>();
            _outputChannelSelectedEvent.Subscribe(p =>
            {
                this.SetupDeviceEvents(p.Module.SourceDevice);
            });

            // A multi-selection has no single device, so tracking is dropped and the indicator is
            // cleared. This handler and the next run on Prism's default thread, while the input
            // and no-selection handlers ask for the UI thread.
            _eventAggregator.GetEvent<MultiDriveModulesSelectedEvent>().Subscribe(p =>
            {
                this.DettachCurrentSelectedDevice();

                this.DeviceUnavailable = false;
            });

            _eventAggregator.GetEvent<MultiOutputChannelsSelectedEvent>().Subscribe(p =>
            {
                this.DettachCurrentSelectedDevice();

                this.DeviceUnavailable = false;
            });

            _eventAggregator.GetEvent<MultiInputChannelsSelectedEvent>().Subscribe(p =>
            {
                this.DettachCurrentSelectedDevice();

                this.DeviceUnavailable = false;
            }, ThreadOption.UIThread);

            _eventAggregator
                .GetEvent<NoDriveModuleSelectionEvent>()
                .Subscribe(() =>
            {
                this.DettachCurrentSelectedDevice();

                this.DeviceUnavailable = false;

                // Restores the same toolbar and nothing-selected views that StartUp shows first.
                _regions.RequestNavigate(
                    "tune.drive.module.channel.toolbar",
                    new Uri("Tune.Module.Toolbar", UriKind.Relative));
                _regions.RequestNavigate(
                    "tune.drive.module.nowt.selected",
                    ViewNames.NothingSelectedUri);

            }, ThreadOption.UIThread);

            // Initial navigation, done after the subscriptions so the workspace opens in the
            // nothing-selected state.
            _regions.RequestNavigate(
                "tune.drive.module.channel.toolbar",
                new Uri("Tune.Module.Toolbar", UriKind.Relative));
            _regions.RequestNavigate(
                "tune.drive.module.nowt.selected",
                ViewNames.NothingSelectedUri);

            // Set only after every subscription and navigation has run, so an exception above
            // leaves the command still executable.
            _started = true;
        }

        private void DettachCurrentSelectedDevice()
        {
            // Removes both handlers and clears the field, and does nothing when no device is
            // tracked. DeviceUnavailable is left as is, so callers reset it themselves.
            if (!ReferenceEquals(currentSelectedDevice, null))
            {
                currentSelectedDevice.DeviceDisconnected -= SelectedDeviceDisconnectedEvent;
                currentSelectedDevice.Ready -= SelectedDeviceReadyEvent;
                currentSelectedDevice = null;
            }
        }

        /// <summary>
        /// Precondition: moduleSourceDevice must be non-null, because its IsUnavailable is read
        /// once it becomes current.
        /// </summary>
        private void SetupDeviceEvents(Daltetia.IO.IDevice moduleSourceDevice)
        {
            // Selecting a channel on the already tracked device changes nothing. Without this
            // check each reselection would attach the handlers again, and every disconnect would
            // then set the flag several times.
            if (!ReferenceEquals(currentSelectedDevice, moduleSourceDevice))
            {
                if (!ReferenceEquals(currentSelectedDevice, null))
                {
                    currentSelectedDevice.DeviceDisconnected -= SelectedDeviceDisconnectedEvent;
                    currentSelectedDevice.Ready -= SelectedDeviceReadyEvent;
                }

                //Cache the new selected device
                currentSelectedDevice = moduleSourceDevice;

                //Inits the view device unavailable indicator
                DeviceUnavailable = currentSelectedDevice.IsUnavailable;

                // Attaching after reading IsUnavailable gives the indicator a starting value, and
                // later device events then overwrite it.
                currentSelectedDevice.DeviceDisconnected += SelectedDeviceDisconnectedEvent;
                currentSelectedDevice.Ready += SelectedDeviceReadyEvent;
            }
        }

        public bool DeviceUnavailable
        {
            get { return _deviceUnavailable; }
            internal set { SetProperty(ref _deviceUnavailable, value); }
        }
        
        private void SelectedDeviceDisconnectedEvent(object sender, DeviceDisconnectedEventArgs e)
        {
            // The change goes through SafeGuiInvoker.TryInvoke, as in FireReady, rather than being
            // set directly inside the device's event handler.
            SafeGuiInvoker.TryInvoke(() => { DeviceUnavailable = true;}, true);
        }

        private void SelectedDeviceReadyEvent(object sender, EventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() => { DeviceUnavailable = false; }, true);
        }

        public ToolbarViewModel Toolbar { get; }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CrossViewModelReadyBusyObserver
    {
        /// <summary>
        /// Per-view record: Count of outstanding busy calls, the times of the last busy and ready
        /// calls, and a running average of busy duration.
        /// </summary>
        [DebuggerDisplay("Count: {Count}, On:{IncOn} Off:{DecOn},  Avg:{Avg}  {TypeName}")]
        class CounterInfo
        {
            public string TypeName;
            public int Count;
            public DateTime IncOn;
            public DateTime DecOn;
            public TimeSpan Avg;
        }

        /// <summary>
        /// Created disabled, with infinite due time and period. ViewReady arms it with a due time
        /// of 0 so that Ready is raised once, off the caller's thread.
        /// </summary>
        Timer _fireReadyTimer;
        /// <summary>
        /// Keyed by the view object passed in, so Register, ViewBusy and ViewReady must all receive
        /// the same instance.
        /// </summary>
        ConcurrentDictionary<object, CounterInfo> _counters;

        public event EventHandler Ready;
        public event EventHandler Busy;

        public CrossViewModelReadyBusyObserver()
        {
            _fireReadyTimer = new Timer(FireReady, null, Timeout.Infinite, Timeout.Infinite);
            _counters = new ConcurrentDictionary<object, CounterInfo>();
        }

        private void FireReady(object state)
        {
            // Disarms the timer so it fires again only when a count next returns to zero.
            _fireReadyTimer.Change(Timeout.Infinite, Timeout.Infinite);

            SafeGuiInvoker.TryInvoke(() => { Ready?.Invoke(this, EventArgs.Empty); }, true);
        }

        public void Register(object view)
        {
            // GetOrAdd keeps any existing entry, so registering again does not reset Count. A new
            // entry starts with Count 0 and Avg 50 ms.
            _counters.GetOrAdd(view, new CounterInfo
            {
                Count = 0,
                IncOn = DateTime.Now,
                Avg = TimeSpan.FromMilliseconds(50),
                TypeName = view.GetType().FullName,
            });
        }

        public void ViewReady(object view)
        {
            if (_counters.TryGetValue(view, out CounterInfo i))
            {
                // Count is not clamped. A ready call with no busy call before it takes Count below
                // zero, and Ready is then scheduled only when the count comes back to exactly
                // zero.
                i.Count--;

                i.DecOn = DateTime.Now;

                var duration = i.DecOn.Subtract(i.IncOn);

                // Averages the old Avg with the latest duration: Avg 50 ms and a 150 ms busy span
                // give (50+150)/2 = 100 ms. The halved tick count is cast to int, so it stays
                // exact only below int.MaxValue ticks, about 214.7 seconds.
                var ticks = (int)((i.Avg.Add(duration)).Ticks / 2);

                i.Avg = TimeSpan.FromTicks(ticks);

                // Checked per view, so Ready is scheduled when any one view's count reaches zero,
                // even while other views are still busy.
                if (i.Count == 0)
                {
                    _fireReadyTimer.Change(0, Timeout.Infinite);
                }
            }
            else
            {
                throw TypeNotRegistered(view);
            }
        }

        public void ViewBusy(object view)
        {
            // The add factory throws, so an unregistered view gets an InvalidOperationException
            // instead of a new entry. The update delegate increments Count and stamps IncOn for
            // duration tracking.
            _counters.AddOrUpdate(view, a =>
            {
                throw TypeNotRegistered(view);
            }, (o, u) =>
            {
                u.Count++;
                u.IncOn = DateTime.Now;

                return u;
            });

            // Unlike Ready, Busy is raised synchronously on the caller's thread for every call.
            Busy?.Invoke(this, EventArgs.Empty);
        }

        private InvalidOperationException TypeNotRegistered(object view)
        {
            return new InvalidOperationException($"Type {view.GetType().FullName} not found.  You must register the type first Register method");
        }
    }
}
