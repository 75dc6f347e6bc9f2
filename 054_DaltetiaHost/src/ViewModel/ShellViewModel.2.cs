/*
 * Drives the main application shell. It picks which top-level screen is shown, fills Prism regions
 * by navigating them to named views, and publishes the current screen and tune sub view through
 * the event aggregator. At construction it reads this machine's product UUID over WMI to set the
 * debug, service and full mode flags, registers flyout views, builds the commands the UI binds to,
 * and subscribes to events that switch screens. Initialize must run, through InitializeCommand,
 * before the quick view, display choice and device function commands can publish, because it
 * fetches their events; it then opens the setup screen and picks a UI scale. Device supervisor
 * events keep the online flag and the network change badge current, and sign-in changes recompute
 * full mode access.
 */
using MahApps.Metro.Controls.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.Security;
using Daltetia.Session;
using Stateless;
using Stateless.Graph;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.Remoting.Messaging;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CountlyAnalytics;

namespace Daltetia.Host.ViewModel
{
    /// <summary>
    /// Programmatically wire into the MEF composition as singleton
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ShellViewModel))]
    public sealed class ShellViewModel : BindableBase
    {
        /// <summary>
        /// Used by every Show method to navigate regions; ClearRegion also reads its region
        /// collection.
        /// </summary>
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Supplies the device that ShowSetupDeviceView announces again after switching to the
        /// setup screen.
        /// </summary>
        private readonly SelectedFeaturesSessionObserver _selectedFeaturesObserver;
        /// <summary>
        /// Receives the scale transform applied to all flyouts in SetUIScale.
        /// </summary>
        private readonly IFlyoutService _flyoutService;
        private readonly DelegateCommand _showPerformModeCommand;
        private readonly DelegateCommand _showNetworkCommand;
        private readonly DelegateCommand _showModulePresetsCommand;
        private readonly DelegateCommand _showDevicePresetsCommand;
        private readonly DelegateCommand _showSessionsCommand;
        /// <summary>
        /// Both preset commands come from the same ExportFactory. Each is a separate export, and
        /// each gets its own ExecuteAction in the constructor.
        /// </summary>
        private readonly DropPresetsViewsCommand _showUserModulePresetsCommand;
        private readonly DropPresetsViewsCommand _showOemModulePresetsCommand;
        /// <summary>
        /// Holds the virtual and physical device supervisors; their device events are hooked in
        /// AttachToSupervisor.
        /// </summary>
        private readonly AttachedDeviceSupervisors _supervisors;
        /// <summary>
        /// Created and owned by this view model. It is fed device counts in DevicesOnlineChanged
        /// and cleared when the network screen is shown.
        /// </summary>
        private readonly NetworkChangeIndicator _networkChangeIndicator;
        /// <summary>
        /// Backing field for AnyDevicesOnline, set from the supervisors on each device event.
        /// </summary>
        private bool _anyDeviceOnline;
        private bool _networkHasUnseenChanges;
        private readonly DelegateCommand _setupDeviceCommand;
        private readonly DelegateCommand _showMultiDeviceFirmwareUpdateCommand;
        private readonly DelegateCommand _showTuneCommand;
        private readonly DelegateCommand _showGroupMixerCommand;
        private readonly DelegateCommand _showFullModeCommand;
        /// <summary>
        /// Its CanExecute is true only until Initialize sets _isInitialized.
        /// </summary>
        private readonly ICommand _initializeCommand;
        /// <summary>
        /// Takes a nullable parameter, so a binding without a value reaches the handler as null and
        /// is ignored there.
        /// </summary>
        private readonly DelegateCommand<DriveModuleQuickView?> _changeQuickViewCommand;
        private readonly DelegateCommand<DriveModuleDisplayChoice?> _changeModuleDisplayChoiceCommand;
        private readonly DelegateCommand<DeviceViewFunctions?> _deviceViewFunctionCommand;

        /// <summary>
        /// MEF constructor. It forwards to the internal overload with ThreadOption.UIThread, so the
        /// subscriptions given that option are delivered on the UI thread.
        /// </summary>
        [ImportingConstructor]
        public ShellViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, IFlyoutService flyoutService,
            DialogProvider dialogProvider,
            SelectedFeaturesSessionObserver selectedFeaturesObserver,
            ExportFactory<DropPresetsViewsCommand> dropPresetsViewsCommandFactory, 
            AttachedDeviceSupervisors supervisors) :
            this(regionManager, eventAggregator, flyoutService, dialogProvider, selectedFeaturesObserver, dropPresetsViewsCommandFactory, supervisors, ThreadOption.UIThread)
        {
        }

        /// <summary>
        /// Overload that lets the caller choose the thread option used by several event
        /// subscriptions below.
        /// </summary>
        internal ShellViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, IFlyoutService flyoutService,
            DialogProvider dialogProvider,
            SelectedFeaturesSessionObserver selectedFeaturesObserver,
            ExportFactory<DropPresetsViewsCommand> dropPresetsViewsCommandFactory, 
            AttachedDeviceSupervisors supervisors, ThreadOption uiThreadOption)
        {
            // Mode detection is wrapped so that any WMI or read failure is logged and construction
            // carries on. In that case the flags keep their earlier values and
            // _hasFullModeMachineAccess stays false.
            try
            {
                // Asks WMI for the Win32_ComputerSystemProduct rows, whose UUID property
                // identifies this machine.
                using (var query = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystemProduct"))
                {
                    // Collects the UUID of every row returned, so a match on any one of them
                    // counts.
                    List<string> guids = new List<string>();
                    //DEBUG MACHINE IDs
                    string[] authorisedDebugMachines = { "4C4C4544-0042-3310-8046-C7C04F593634", "4C4C4544-0042-5410-8031-B8C04F513133", "4C4C4544-004D-4B10-8034-B4C04F385333" };

                    foreach (var obj in query.Get())
                    {
                        // Each returned management object is disposed as soon as its UUID has been
                        // read.
                        using (ManagementObject mo = (ManagementObject)obj)
                        {
                            // If a row has no UUID, the indexer gives null and ToString throws,
                            // which sends control to the catch below.
                            guids.Add(mo["UUID"].ToString());
                        }
                    }
                    // Debug mode is on when any collected UUID equals a listed id exactly.
                    // Intersect uses default string equality, so the match is ordinal and
                    // case-sensitive.
                    CurrentSessionConfiguration.IsDebugMode = (from guid in guids
                                                               select guid).Intersect(authorisedDebugMachines).Any();


                    string[] authorisedServiceMachines = { "4C4C4544-0054-3210-8035-C7C04F433034", "4C4C4544-0058-4B10-8048-C3C04F475333", "6F659A82-763D-4178-B4BA-32C9754A95AB", "4C4C4544-0048-4310-8042-B1C04F465333"  };
                    // The same match is made against a second list. The result is kept in a field
                    // because UpdateFullModeStatus combines it with account access again on every
                    // sign-in change.
                    _hasFullModeMachineAccess = (from guid in guids
                                                 select guid).Intersect(authorisedServiceMachines).Any();
 
                    CurrentSessionConfiguration.IsServiceMode = _hasFullModeMachineAccess;

                    // With a debugger attached, service mode and full mode are turned on whatever
                    // the machine match.
                    if (Debugger.IsAttached)
                    {
                        CurrentSessionConfiguration.IsServiceMode = true;
                        CurrentSessionConfiguration.IsFullMode = true;
                    }
                    // Computes IsFullMode from the machine match and the account signed in right
                    // now, so the flag is set before any sign-in event arrives.
                    UpdateFullModeStatus();
                }
            }
            catch (Exception ex)
            {
                // Publishes an error entry instead of failing construction; the null-conditional
                // calls let this line run even without an aggregator.
                eventAggregator?.GetEvent<InsertErrorEvent>()?.Publish(new LogInformation() { Title = "Error thrown calculating dev mode", Details = $"Exception thrown while trying to see if we should turn on dev mode. [Exception: {ex}]" });
            }

            // The fields are assigned after the detection block because detection uses none of
            // them.
            _supervisors = supervisors;
            _networkChangeIndicator = new NetworkChangeIndicator();
            _flyoutService = flyoutService;
            _selectedFeaturesObserver = selectedFeaturesObserver;
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;

            // RegisterViewWithRegion uses Prism view discovery, so these views appear when their
            // regions are created, with no navigation request.
            regionManager.RegisterViewWithRegion(RegionNames.RightWindowCommandsRegion,
                                                 typeof(Views.ShellRightTitlebarCommandsView));
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(Views.OutputFlyoutView));
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(Views.ShellSettingsFlyoutView));
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(Views.AboutView));
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(Views.UpdatesView));
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(Views.BackgroundTasksView));
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(Views.GarsanixInspectorFlyoutView));

            // Static event; the handler moves off the OEM presets screen when needed and refreshes
            // full mode and IsUserSignIn.
            CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;
            // The start values are written to the fields directly, because the setters publish
            // only on a change. The next lines publish Setup and ChannelEq explicitly so
            // subscribers learn the initial screen and sub view.
            _view = ShellViews.Setup;
            _tuneSubView = TuneSubViews.ChannelEq;
            _shellViewChangedEvent = _eventAggregator.GetEvent<ShellViewChangedEvent>();
            _shellViewChangedEvent.Publish(_view);
            _tuneSubViewChangedEvent = _eventAggregator.GetEvent<TuneSubViewChangedEvent>();
            _tuneSubViewChangedEvent.Publish(_tuneSubView);
            // Commands built without a canExecute delegate are always enabled.
            _showTuneCommand = new DelegateCommand(
                () => ShowTuneView());
            _showGroupMixerCommand = new DelegateCommand(
                () => ShowGroupMixer()
                );
            _showFullModeCommand = new DelegateCommand(
                () => ShowFullModeView()
                );
            _showPerformModeCommand = new DelegateCommand(
                () => ShowPerformView()
                );
            _showNetworkCommand = new DelegateCommand(
                () => ShowNetworkViews()
                );
            _showModulePresetsCommand = new DelegateCommand(
                () => ShowOldModulePresetsViews()
                );
            _showDevicePresetsCommand = new DelegateCommand(
               () => ShowUserPresetsViews()
               );
            _showSessionsCommand = new DelegateCommand(
               () => ShowSessionsView()
               );
            // Each CreateExport call yields a new DropPresetsViewsCommand, whose action is
            // attached after creation.
            _showOemModulePresetsCommand = dropPresetsViewsCommandFactory.CreateExport().Value;
            _showOemModulePresetsCommand.ExecuteAction = new Action(() => ShowOemDevicePresetsViews());
            _showUserModulePresetsCommand = dropPresetsViewsCommandFactory.CreateExport().Value;
            _showUserModulePresetsCommand.ExecuteAction = new Action(() => ShowUserModulePresetsViews());
            // Explicit canExecute that always returns true, so the setup command is never
            // disabled.
            _setupDeviceCommand = new DelegateCommand(
                () => ShowSetupDeviceView(),
                () => true);
            _showMultiDeviceFirmwareUpdateCommand = new DelegateCommand(
                    () => ShowMultiDeviceFirmwareUpdateView(),
                    () => true);
            // Enabled only while _isInitialized is false.
            _initializeCommand = new DelegateCommand(
                () => Initialize(),
                () => _isInitialized == false);
            _addGroupCommand = new DelegateCommand(
                () => AddGroup()
                );
            // These channel and group-pool subscriptions pass no thread option, so Prism's default
            // delivers them on the publishing thread. Later subscriptions use uiThreadOption.
            _eventAggregator.GetEvent<AllGroupsReturnedToPoolEvent>().Subscribe(() => ShowTuneView());
            _eventAggregator.GetEvent<InputChannelSelectedEvent>().Subscribe(
                    p => ShowTuneView());

            _eventAggregator.GetEvent<OutputChannelSelectedEvent>().Subscribe(
                    P => ShowTuneView());

            _eventAggregator.GetEvent<MultiOutputChannelsSelectedEvent>().Subscribe(
                P => ShowTuneView());

            _eventAggregator.GetEvent<MultiInputChannelsSelectedEvent>().Subscribe(
                    P => ShowTuneView());

            // Selecting a group opens the groups sub view rather than channel EQ.
            _eventAggregator.GetEvent<GroupSelectedEvent>().Subscribe(P => ShowGroupsView(), uiThreadOption);

            _eventAggregator.GetEvent<ShowNetworkViewRequestedEvent>().Subscribe(() => ShowNetworkViews(), uiThreadOption);
            _eventAggregator.GetEvent<ShowUserPresetsViewEvent>().Subscribe(() => ShowUserModulePresetsViews(), uiThreadOption);
            _eventAggregator.GetEvent<ShowOemPresetsViewEvent>().Subscribe(() => ShowOemDevicePresetsViews(), uiThreadOption);

            // A null value is ignored. Otherwise the session records the choice if one has been
            // imported, and the change is published through the event fetched in Initialize and
            // logged to analytics.
            _changeQuickViewCommand = new DelegateCommand<DriveModuleQuickView?>(
                view =>
                {
                    if (!view.HasValue) return;

                    if (Session != null && view.HasValue)
                    {
                        Session.DriveModuleQuickView = view.Value;
                    }
                    _quickViewChangedEventer.Publish(view.Value);
                    CountlyAnalytics.ButtonPress.LogButtonPress($"TuneQuickView {view.Value}", $"Quick view changed to {view.Value}");
                });
            // Same pattern as the quick view command: ignore null, store the choice on the session
            // when present, publish, then log.
            _changeModuleDisplayChoiceCommand = new DelegateCommand<DriveModuleDisplayChoice?>(
               choice =>
               {
                   if (!choice.HasValue) return;

                   if (Session != null)
                   {
                       Session.DriveModuleDisplayChoice = choice.Value;
                   }
                   _quickViewModuleChoicedEventer.Publish(choice.Value);
                   CountlyAnalytics.ButtonPress.LogButtonPress($"DriveModuleDisplayChoice {choice.Value}", $"Drive module display choice changed to {choice.Value}");
               });
            // The name of the chosen enum value decides whether a confirmation dialog comes before
            // the function is published.
            _deviceViewFunctionCommand = new DelegateCommand<DeviceViewFunctions?>(
               button =>
               {
                   var selectedDeviceConfiguration = button.Value;

                   // Only these two functions ask for confirmation first. Every other
                   // DeviceViewFunctions value is published straight away. They are matched by
                   // name: DeviceViewFunctions declares neither of them yet.
                   var scuryBtns = new[] { "ResetToDefaults", "PurgeSettings" };

                   // ToString on an enum value returns its member name, so this is a plain string
                   // comparison against the two names.
                   var needPopUp = scuryBtns.Contains(selectedDeviceConfiguration.ToString());

                   if (!needPopUp)
                   {
                       _deviceViewFunctionCalledEventer.Publish(selectedDeviceConfiguration);
                       CountlyAnalytics.ButtonPress.LogButtonPress($"DeviceViewFunction {selectedDeviceConfiguration}", $"Device view function called {selectedDeviceConfiguration}");
                   }
                   else
                   {
                       // The confirmation path runs as an async lambda through SafeGuiInvoker.
                       // Publishing and logging happen only after the dialog has returned.
                       SafeGuiInvoker.TryInvoke(async () =>
                                                {
                                                    // Splits the name before each capital letter and
                                                    // rejoins the parts with spaces. For example,
                                                    // "ResetToDefaults" splits into "", "Reset", "To",
                                                    // "Defaults", which gives " Reset To Defaults" with
                                                    // a leading space, so the prompt reads "Are you sure
                                                    // you want to Reset To Defaults?".
                                                    var label = string.Join(" ", Regex.Split(selectedDeviceConfiguration.ToString(), @"(?=[A-Z])"));

                                                    var result = await dialogProvider.ShowMessageAsync("Confirm action", "Are you sure you want to" + label + "?", MessageDialogStyle.AffirmativeAndNegative);

                                                    // Only an explicit Affirmative answer goes ahead and
                                                    // publishes the function. Any other result, a
                                                    // cancel included, stops it.
                                                    if (result != MessageDialogResult.Affirmative) return;

                                                    _deviceViewFunctionCalledEventer.Publish(selectedDeviceConfiguration);
                                                    CountlyAnalytics.ButtonPress.LogButtonPress($"DeviceViewFunction {selectedDeviceConfiguration}", $"Device view function called {selectedDeviceConfiguration}");
                                                }, true);
                   }
               });

            // Requests to bring a device or channel into focus first switch to the screen that
            // shows it, delivered with uiThreadOption.
            _eventAggregator.GetEvent<BringDeviceIntoFocusInDeviceSetupViewEvent>().Subscribe(p => ShowSetupDeviceView(), uiThreadOption);
            _eventAggregator.GetEvent<BringInputChannelIntoFocusInTuneViewEvent>().Subscribe(p => ShowTuneView(), uiThreadOption);
            _eventAggregator.GetEvent<BringOutputChannelIntoFocusInTuneViewEvent>().Subscribe(p => ShowTuneView(), uiThreadOption);

            // Static configuration event; sort order and UI scale changes reach this instance
            // through it.
            CurrentSessionConfiguration.StaticPropertyChanged += OnStaticPropertyChanged;

            _supervisors.AvailabilityChanged += Supervisors_AvailabilityChanged;
            // If the supervisors singleton has been initialized before this constructor is called
            // we won't hit this coming through, since subscription occurs after the event.
            if (_supervisors.Virtual != null)
            {
                AttachToSupervisor();
            }
        }

        /// <summary>
        /// Navigates the sessions region before switching the screen, so subscribers to the screen
        /// change find the workspace already requested.
        /// </summary>
        private void ShowSessionsView()
        {
            _regionManager.RequestNavigate(RegionNames.SessionsRegion, new Uri("Sessions.Module.Workspace", UriKind.Relative));
            View = ShellViews.Sessions;
            CountlyAnalytics.ButtonPress.ViewButtonPress("Sessions");
        }

        /// <summary>
        /// Property names are matched as strings, and any other static property change is ignored.
        /// </summary>
        private void OnStaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentSortOrder")
            {
                CurrentSortOrder = CurrentSessionConfiguration.CurrentSortOrder;
            }
            else if (e.PropertyName == "UIScaleRatio" || e.PropertyName == "UIScalePercent")
            {
                SetUIScale();
            }
        }

        /// <summary>
        /// Applies the same factor on both axes to every flyout; for example, 0.75 draws them at
        /// three quarters of their size.
        /// </summary>
        private void SetUIScale()
        {
            var scale = CurrentSessionConfiguration.CalculatedUIScale();

            _flyoutService.ScaleFlyouts(new ScaleTransform(scale, scale));

        }

        private void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            // Signing in as no user, or as a Contractor, while the OEM presets screen is showing moves
            // away from that screen. It goes to user presets when debugging, otherwise to device
            // setup.
            if (View == ShellViews.OemPresets &&
                (e.ToUser.UserType == AuthorisedUserType.DefaultUser ||
                e.ToUser.UserType == AuthorisedUserType.Contractor))
            {
                if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
                {
                    // Both calls leave View at UserPresets; the second also navigates the preset
                    // regions to the user module preset workspace.
                    ShowUserPresetsViews();
                    ShowUserModulePresetsViews();
                }
                else
                {
                    ShowSetupDeviceView();
                }
            }

            // This runs on every sign-in change whether or not the screen moved. IsUserSignIn is
            // raised by hand because its getter reads static state that sends no notification of
            // its own.
            UpdateFullModeStatus();

            RaisePropertyChanged("IsUserSignIn");
        }

        /// <summary>
        /// Property imports are filled by MEF after the constructor returns, so they are null
        /// during construction.
        /// </summary>
        [Import]
        public TuneViewGridSplitterPlacementProvider TuneViewSession { get; internal set; }

        [Import]
        public SetupViewGridSplitterPlacementProvider SetupViewSession { get; internal set; }

        /// <summary>
        /// Backing field for the imported Session. It is null until MEF sets it, which is why the
        /// quick view and display choice commands test for null.
        /// </summary>
        ApplicationSession _session;
        ICommand _addGroupCommand;
        private IEventAggregator _eventAggregator;
        TuneSubViews _tuneSubView;
        /// <summary>
        /// Both events are fetched once in the constructor and reused by the View and TuneSubView
        /// setters.
        /// </summary>
        readonly ShellViewChangedEvent _shellViewChangedEvent;
        readonly TuneSubViewChangedEvent _tuneSubViewChangedEvent;

        [Import]
        public ApplicationSession Session
        {
            get { return _session; }
            // SetProperty raises PropertyChanged only when the new reference differs from the
            // stored one.
            internal set { SetProperty(ref _session, value); }
        }

        /// <summary>
        /// Set the sub view of the main tune view. It controls things like which tab is currently selected
        /// </summary>
        public TuneSubViews TuneSubView
        {
            get
            {
                return _tuneSubView;
            }
            private set
            {
                // Publishes only on an actual change, so setting the same sub view again sends
                // nothing.
                if (SetProperty(ref _tuneSubView, value))
                {
                    _tuneSubViewChangedEvent.Publish(_tuneSubView);
                }
            }
        }

        ShellViews _view;
        public ShellViews View
        {
            get
            {
                return _view;
            }

            set
            {
                // On a switch to Network, the changes are acknowledged before publishing, so the
                // badge is already cleared when subscribers hear of the switch.
                if (SetProperty(ref _view, value))
                {
                    if (_view == ShellViews.Network)
                    {
                        AcknowledgeNetworkChanges();
                    }
                    _shellViewChangedEvent.Publish(_view);
                }
            }
        }

        public bool AnyDevicesOnline
        {
            get { return _anyDeviceOnline; }
            // Public setter; the value is also refreshed from the supervisors in
            // DevicesOnlineChanged.
            set { SetProperty(ref _anyDeviceOnline, value); }
        }

        public bool NetworkHasUnseenChanges
        {
            get { return _networkHasUnseenChanges; }
            // Changes only through DevicesOnlineChanged and AcknowledgeNetworkChanges.
            private set { SetProperty(ref _networkHasUnseenChanges, value); }
        }

        //ShellViews Property used by user preset visiblity bindings
        public bool IsUserSignIn
        {
            // Any signed-in user type other than DefaultUser counts as signed in, Contractor included.
            get => CurrentUserSecuityPrincipal.UserType != AuthorisedUserType.DefaultUser;
        }

        #region Commands

        /// <summary>
        /// These properties expose fields fixed in the constructor, so they never raise change
        /// notifications.
        /// </summary>
        public ICommand ChangeQuickViewCommand { get { return _changeQuickViewCommand; } }
        public ICommand ChangeModuleDisplayChoiceCommand { get { return _changeModuleDisplayChoiceCommand; } }
        public ICommand DeviceViewFunctionCommand { get { return _deviceViewFunctionCommand; } }
        public ICommand InitializeCommand { get { return _initializeCommand; } }
        public ICommand ShowPerformModeCommand { get { return _showPerformModeCommand; } }
        public ICommand ShowNetworkCommand { get { return _showNetworkCommand; } }
        public ICommand ShowModulePresetsCommand { get { return _showModulePresetsCommand; } }
        public ICommand ShowDevicePresetsCommand { get { return _showDevicePresetsCommand; } }
        public ICommand SetupDeviceCommand { get { return _setupDeviceCommand; } }
        public ICommand ShowMultiDeviceFirmwareUpdateCommand { get { return _showMultiDeviceFirmwareUpdateCommand; } }
        public ICommand ShowTuneCommand { get { return _showTuneCommand; } }
        public ICommand ShowGroupMixerCommand { get { return _showGroupMixerCommand; } }
        public ICommand ShowFullModeCommand { get { return _showFullModeCommand; } }
        public ICommand AddGroupCommand { get { return _addGroupCommand; } }

        public ICommand ShowUserModulePresetsCommand { get { return _showUserModulePresetsCommand; } }
        public ICommand ShowOemModulePresetsCommand { get { return _showOemModulePresetsCommand; } }

        public ICommand ShowSessionCommand { get { return _showSessionsCommand; } }
        #endregion

        /// <summary>
        /// Static field, so the sort order is shared by every instance of this class.
        /// </summary>
        static CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum _currentSortOrder;

        public CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum CurrentSortOrder
        {
            get
            {
                return _currentSortOrder;
            }
            private set
            {
                // Both properties are raised because SortButtonToolTip is derived from
                // CurrentSortOrder.
                if (_currentSortOrder != value)
                {

                    _currentSortOrder = value;
                    RaisePropertyChanged("CurrentSortOrder");
                    RaisePropertyChanged("SortButtonToolTip");
                }
            }
        }

        public string SortButtonToolTip
        {
            get
            {
                // Any sort value not listed below falls back to the text "Sort devices".
                switch (CurrentSortOrder)
                {
                    case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.NameAscending:
                        return "Sort by name ascending";
                    case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.NameDescending:
                        return "Sort by name descending";
                    case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.IpAscending:
                        return "Sort by ip address ascending";
                    case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.IpDescending:
                        return "Sort by ip address descending";
                    case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.RackAscending:
                        return "Sort by rack and position ascending";
                    case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.RackDescending:
                        return "Sort by rack and position descending";
                    default:
                        return "Sort devices";
                }
            }
        }

        /// <summary>
        /// Navigates the tune workspace, passes AddGroup=true to the explorer, floating commands
        /// and menu bar regions, opens the groups sub view, and then asks subscribers to add a new
        /// group.
        /// </summary>
        void AddGroup()
        {
            _regionManager.RequestNavigate(RegionNames.TuneFeatureDetailRegion, new Uri("Tune.Module.Workspace", UriKind.Relative));
            // A single parameter set is shared by the three navigations that follow.
            var navigationParameters = new NavigationParameters
                               {
                                   {"AddGroup", true}
                               };


            _regionManager.RequestNavigate(RegionNames.TuneExplorerRegion, new Uri("Tune.Modules.Explorer", UriKind.Relative), navigationParameters);
            _regionManager.RequestNavigate(RegionNames.TuneExplorerFloatingCommandsRegion, new Uri("Tune.Modules.Explorer.Floating.Commands", UriKind.Relative), navigationParameters);
            _regionManager.RequestNavigate(RegionNames.MenuBarCanvasCommandsRegion, new Uri("Tune.MenuBar.Canvas.Commands", UriKind.Relative), navigationParameters);

            // ShowGroupsView sets GroupChannelEq, switches to Tune and logs its own analytics
            // entry, so adding a group logs two button presses.
            ShowGroupsView();
            _eventAggregator.GetEvent<AddNewGroupRequestEvent>().Publish();
            View = ShellViews.Tune;
            CountlyAnalytics.ButtonPress.LogButtonPress("AddGroup", "Add group in tune view");
        }

        void ShowSetupDeviceView()
        {
            View = ShellViews.Setup;

            // populate setup view - first make sure setup view is visible
            // then notify everyone that the device selection has been made
            // in the main tune view
            if (_selectedFeaturesObserver.SelectedDevice != null)
            {
                _eventAggregator.GetEvent<DeviceSelectedEvent>().Publish(_selectedFeaturesObserver.SelectedDevice);
            }
            CountlyAnalytics.ButtonPress.LogButtonPress("SetupView", "Show Setup View");
        }

        /// <summary>
        /// Opens the firmware update workspace and the all-devices explorer while keeping the Setup
        /// screen.
        /// </summary>
        void ShowMultiDeviceFirmwareUpdateView()
        {
            _regionManager.RequestNavigate(RegionNames.MultiDeviceFirmwareUpdateRegion, new Uri("Multi.Device.Firmware.Update.Workspace", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.DevicesExplorerRegion, new Uri("AllDevicesView", UriKind.Relative));

            View = ShellViews.Setup;
            CountlyAnalytics.ButtonPress.LogButtonPress("MultiDeviceFirmwareUpdate", "Show Multi Device Firmware Update View");
        }

        /// <summary>
        /// The sub view is set before View, so TuneSubViewChangedEvent is published before
        /// ShellViewChangedEvent.
        /// </summary>
        void ShowGroupsView()
        {
            TuneSubView = TuneSubViews.GroupChannelEq;
            _regionManager.RequestNavigate(RegionNames.TuneFeatureDetailRegion, new Uri("Tune.Module.Workspace", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.TuneGroupDetailRegion, new Uri("Tune.Groups.Workspace", UriKind.Relative));
            View = ShellViews.Tune;
            CountlyAnalytics.ButtonPress.LogButtonPress("GroupView", "Show Groups View");
        }

        /// <summary>
        /// Navigates the same regions as the tune view except the feature detail region, which
        /// keeps its current content. ShowGroupMixerEvent is published after the screen has
        /// switched.
        /// </summary>
        void ShowGroupMixer()
        {
            TuneSubView = TuneSubViews.GroupChannelEq;
            _regionManager.RequestNavigate(RegionNames.TuneGroupDetailRegion, new Uri("Tune.Groups.Workspace", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.TuneExplorerRegion, new Uri("Tune.Modules.Explorer", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.TuneExplorerFloatingCommandsRegion, new Uri("Tune.Modules.Explorer.Floating.Commands", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.MenuBarCanvasCommandsRegion, new Uri("Tune.MenuBar.Canvas.Commands", UriKind.Relative));
            View = ShellViews.Tune;
            _eventAggregator.GetEvent<ShowGroupMixerEvent>().Publish();
            CountlyAnalytics.ButtonPress.LogButtonPress("GroupMixer", "Show Group Mixer View");
        }

        /// <summary>
        /// Resets the sub view to ChannelEq. Channel selection, focus requests and the
        /// groups-returned event all route here.
        /// </summary>
        void ShowTuneView()
        {
            TuneSubView = TuneSubViews.ChannelEq;
            _regionManager.RequestNavigate(RegionNames.TuneFeatureDetailRegion, new Uri("Tune.Module.Workspace", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.TuneExplorerRegion, new Uri("Tune.Modules.Explorer", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.TuneExplorerFloatingCommandsRegion, new Uri("Tune.Modules.Explorer.Floating.Commands", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.MenuBarCanvasCommandsRegion, new Uri("Tune.MenuBar.Canvas.Commands", UriKind.Relative));
            View = ShellViews.Tune;
            CountlyAnalytics.ButtonPress.ViewButtonPress("Tune View");
        }

        /// <summary>
        /// The OEM and user module preset screens share one explorer view and differ only in the
        /// detail workspace and the View value.
        /// </summary>
        void ShowOemDevicePresetsViews()
        {
            _regionManager.RequestNavigate(RegionNames.ModulePresetsExplorerRegion,
                                           new Uri("ModulePreset.Explorer.View", UriKind.Relative));

            _regionManager.RequestNavigate(RegionNames.ModulePresetsFeatureDetailRegion,
                                           new Uri("OemModulePreset.Workspace.View", UriKind.Relative));

            View = ShellViews.OemPresets;
            CountlyAnalytics.ButtonPress.ViewButtonPress("Oem Module Presets");
        }

        void ShowUserModulePresetsViews()
        {
            _regionManager.RequestNavigate(RegionNames.ModulePresetsExplorerRegion,
                                           new Uri("ModulePreset.Explorer.View", UriKind.Relative));

            _regionManager.RequestNavigate(RegionNames.ModulePresetsFeatureDetailRegion,
                                           new Uri("UserModulePreset.Workspace.View", UriKind.Relative));

            View = ShellViews.UserPresets;
            CountlyAnalytics.ButtonPress.ViewButtonPress("User Module Presets");
        }

        private void ShowNetworkViews()
        {
            _regionManager.RequestNavigate(RegionNames.NetworksExplorerRegion,
                                           new Uri("NetworkConfig.Explorer.View", UriKind.Relative));
            View = ShellViews.Network;
            CountlyAnalytics.ButtonPress.ViewButtonPress("Network view");
        }

        
        /// <summary>
        /// Performs the same navigation and screen change as ShowUserModulePresetsViews; only the
        /// analytics label differs.
        /// </summary>
        void ShowOldModulePresetsViews()
        {
            _regionManager.RequestNavigate(RegionNames.ModulePresetsExplorerRegion,
                                           new Uri("ModulePreset.Explorer.View", UriKind.Relative));

            _regionManager.RequestNavigate(RegionNames.ModulePresetsFeatureDetailRegion,
                                           new Uri("UserModulePreset.Workspace.View", UriKind.Relative));

            View = ShellViews.UserPresets;
            CountlyAnalytics.ButtonPress.ViewButtonPress("OLD User Module Presets");
        }

        
        /// <summary>
        /// Switches the screen only, with no navigation, so the preset regions keep whatever they
        /// last showed.
        /// </summary>
        void ShowUserPresetsViews()
        {
            View = ShellViews.UserPresets;
            CountlyAnalytics.ButtonPress.ViewButtonPress("OLD User Presets");
        }

        /// <summary>
        /// The views are copied into a list first, so removing them does not change the collection
        /// being walked.
        /// </summary>
        void ClearRegion(string regionName)
        {
            var region = _regionManager.Regions[regionName];
            var viewsToRemove = new List<object>(region.Views);
            viewsToRemove.ForEach(i=>region.Remove(i));
        }

        /// <summary>
        /// Requests the drive modules explorer and workspace, then switches to the Perform screen.
        /// </summary>
        void ShowPerformView()
        {
            _regionManager.RequestNavigate(RegionNames.DrivesExplorerRegion, new Uri("DriveModulesExplorer", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.DriveFeatureDetailRegion, new Uri("DriveModulesWorkspace", UriKind.Relative));
            View = ShellViews.Perform;
            CountlyAnalytics.ButtonPress.ViewButtonPress("Perform View");
        }

        /// <summary>
        /// Requests the full mode view in its region, then switches to the FullMode screen.
        /// </summary>
        void ShowFullModeView()
        {
            
            _regionManager.RequestNavigate(RegionNames.FullModeRegion, new Uri("FullModeView", UriKind.Relative));
            View = ShellViews.FullMode;
            CountlyAnalytics.ButtonPress.ViewButtonPress("FullMode");
        }

        /// <summary>
        /// Read by InitializeCommand's canExecute and set at the start of Initialize.
        /// </summary>
        bool _isInitialized = false;
        /// <summary>
        /// The three event fields below are null until Initialize fetches them.
        /// </summary>
        Daltetia.Host.Infrastructure.Events.DriveModuleQuickViewChangedEvent _quickViewChangedEventer;
        DriveModuleDisplayChoiceChangedEvent _quickViewModuleChoicedEventer;
        DeviceViewFunctionCalledEvent _deviceViewFunctionCalledEventer;
        /// <summary>
        /// Machine-based full mode access, set once in the constructor and combined with account
        /// access in UpdateFullModeStatus.
        /// </summary>
        private bool _hasFullModeMachineAccess;

        /// <summary>
        /// Steps run in a fixed order: set the guard flag, sync the sort order, fetch the events
        /// the commands publish through, run the setup command (which switches to Setup and
        /// announces the selected device again), and finally choose a UI scale.
        /// </summary>
        void Initialize()
        {
            _isInitialized = true;
            CurrentSortOrder = CurrentSessionConfiguration.CurrentSortOrder;
            _quickViewChangedEventer = _eventAggregator.GetEvent<Daltetia.Host.Infrastructure.Events.DriveModuleQuickViewChangedEvent>();
            _quickViewModuleChoicedEventer = _eventAggregator.GetEvent<DriveModuleDisplayChoiceChangedEvent>();
            _deviceViewFunctionCalledEventer = _eventAggregator.GetEvent<DeviceViewFunctionCalledEvent>();
            _setupDeviceCommand.Execute();
            AdjustScaleForResolution();
        }

        void AdjustScaleForResolution()
        {

            double scale = CurrentSessionConfiguration.UIScaleRatio;

            // A stored ratio of 0 or 1 is treated as no choice and replaced with one fitted to the
            // screen; any other stored ratio is kept.
            if (0 == scale || 1 == scale)
            {
                // override default with something sensible for the current resolution.
                // Note that something heading towards a 5 digit pixel width from global becomes impractical.

                double W = SystemParameters.PrimaryScreenWidth;
                double H = SystemParameters.PrimaryScreenHeight;

                float designScale = 1;

                double ideal_W = 1920 * designScale;
                double ideal_H = 1080 * designScale;

                // Each axis is compared to a 1920 by 1080 design and the smaller factor wins. For
                // example, 1366 by 768 gives 0.7115 and 0.7111, so the scale is about 0.711. A
                // 3840 by 2160 screen gives 2 on both axes, which is capped to 1 below.
                double sF_W = W / ideal_W;
                double sF_H = H / ideal_H;

                scale = System.Math.Min(sF_W, sF_H);

                // The scale only ever shrinks the UI below its design size and never enlarges it.
                if (scale > 1.0) scale = 1.0;

            }

            // Stored through SetUIScale even when the kept ratio is unchanged.
            CurrentSessionConfiguration.SetUIScale(scale);
        }

        /// <summary>
        /// Fires when the supervisors become available after this instance already exists.
        /// </summary>
        private void Supervisors_AvailabilityChanged(object sender, EventArgs e)
        {
            AttachToSupervisor();
        }

        private void AttachToSupervisor()
        {
            // Unsubscribing first means later availability events do not attach the device
            // handlers again, whether the first attach came from the constructor or from this
            // event.
            _supervisors.AvailabilityChanged -= Supervisors_AvailabilityChanged;
            var virt = _supervisors.Virtual;
            // One handler serves all four events on both supervisors. It recomputes from totals,
            // so it does not matter which event fired.
            virt.NewDeviceFound += DevicesOnlineChanged;
            virt.TerminateDevice += DevicesOnlineChanged;
            virt.NewFallbackDeviceFound += DevicesOnlineChanged;
            virt.FirmwareUpdateRequired += DevicesOnlineChanged;
            var phys = _supervisors.Physical;
            phys.NewDeviceFound += DevicesOnlineChanged;
            phys.TerminateDevice += DevicesOnlineChanged;
            phys.NewFallbackDeviceFound += DevicesOnlineChanged;
            phys.FirmwareUpdateRequired += DevicesOnlineChanged;
        }

        /// <summary>
        /// Refreshes the online flag, gives the indicator the total device count and the current
        /// screen, and copies its unseen-changes result into the bound property.
        /// </summary>
        private void DevicesOnlineChanged(object sender, EventArgs e)
        {
            AnyDevicesOnline = _supervisors.AnyDevices;
            _networkChangeIndicator.RecordDeviceCount(CountAttachedDevices(), View);
            NetworkHasUnseenChanges = _networkChangeIndicator.HasUnseenChanges;
        }

        private int CountAttachedDevices()
        {
            // Each side is null-safe, so a missing supervisor or device list counts as zero. For
            // example, 2 virtual and 3 physical devices give 5.
            var virt = _supervisors.Virtual?.DevicesCopy?.Count ?? 0;
            var phys = _supervisors.Physical?.DevicesCopy?.Count ?? 0;
            return virt + phys;
        }

        /// <summary>
        /// Clears the indicator and the bound badge together; the View setter calls this when the
        /// Network screen is chosen.
        /// </summary>
        private void AcknowledgeNetworkChanges()
        {
            _networkChangeIndicator.Acknowledge();
            NetworkHasUnseenChanges = false;
        }

        /// <summary>
        /// Full mode is granted if this machine is in the service list or the signed-in account
        /// qualifies. The account must be an Oem user, and its AccountId must match a listed
        /// name exactly, including case. This reruns on every sign-in change, so signing out drops
        /// account-based access but keeps machine-based access.
        /// </summary>
        private void UpdateFullModeStatus()
        {
            string[] autharisedUsers = {"Alnevan Audio"};
            var userHasFullModeAcccess = CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.Oem
                                         && autharisedUsers.Contains(CurrentUserSecuityPrincipal.AccountId);

            // Sets the flag in both directions: a match from either source turns it on, and no
            // match from either turns it off.
            CurrentSessionConfiguration.IsFullMode = _hasFullModeMachineAccess || userHasFullModeAcccess;
        }
    }
}
