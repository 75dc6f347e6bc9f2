/*
 * Acts as the single shared view model of the main shell. It tracks which top-level view
 * (ShellViews) and which Tune sub view is shown, and it announces every change through Prism
 * events so other parts can follow. The constructor first sets debug mode from the machine's
 * hardware UUID. It then registers the title-bar and flyout views, builds the commands and
 * subscribes to events that force a view switch. Each Show method requests Prism region navigation
 * and then sets View, whose setter publishes ShellViewChangedEvent only on a real change.
 * InitializeCommand has to run before the quick-view, device-function and session commands,
 * because it fetches the events those commands publish.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Views;
using Daltetia.IO;
using Daltetia.Security;
using Daltetia.Session;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using System.Collections.Generic;
using MahApps.Metro;
using System.Text.RegularExpressions;
using Daltetia.Diagnostics;
using Daltetia.Data;
using System.ComponentModel;
using System.Management;

namespace Daltetia.Host.ViewModel
{
    /// <summary>
    /// The Shared creation policy means MEF hands every importer the same instance, so the
    /// constructor's registrations and subscriptions happen once per container.
    /// </summary>
    [Export(typeof(ShellViewModel)), PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ShellViewModel : BindableBase
    {
        #region Private Fields

        private readonly IRegionManager _regionManager;
        private readonly SelectedFeaturesSessionObserver _selectedFeaturesObserver;
        private readonly IFlyoutService _flyoutService;

        /// <summary>
        /// Each of these commands only switches views, and each wraps one of the private Show
        /// methods below.
        /// </summary>
        private readonly DelegateCommand
            _showPerformModeCommand,
            _showNetworkCommand,
            _showModulePresetsCommand,
            _showDevicePresetsCommand;

        /// <summary>
        /// These are two separate instances from the export factory, and the constructor gives each
        /// its own ExecuteAction.
        /// </summary>
        private readonly DropPresetsViewsCommand _showUserModulePresetsCommand, _showOemModulePresetsCommand;

        /// <summary>
        /// Gives access to the virtual and physical supervisors. AttachToSupervisor hooks their
        /// device events once.
        /// </summary>
        private readonly AttachedDeviceSupervisors _supervisors;
        /// <summary>
        /// Backing field for AnyDevicesOnline. It is refreshed from _supervisors.AnyDevices each
        /// time a supervisor device event fires.
        /// </summary>
        private bool _anyDeviceOnline;

        private readonly DelegateCommand
            _setupDeviceCommand,
            _showMultiDeviceFirmwareUpdateCommand,
            _showTuneCommand,
            _showGroupMixerCommand;

        /// <summary>
        /// It can execute only while _isInitialized is false, and Initialize sets that flag as its
        /// first step.
        /// </summary>
        private readonly ICommand _initializeCommand;
        private bool _isInitialized;

        /// <summary>
        /// These three events stay null until Initialize fetches them from the aggregator. The
        /// commands built in the constructor publish through them.
        /// </summary>
        private DriveModuleQuickViewChangedEvent _quickViewChangedEventer;
        private DeviceViewFunctionCalledEvent _deviceViewFunctionCalledEventer;
        private SessionSelectedEvent _sessionViewFunctionCalledEventer;
        /// <summary>
        /// Starts as SetupDeviceView. Later changes go through View so that each one is published.
        /// </summary>
        private ShellViews _view;

        private readonly DelegateCommand<DriveModuleQuickView?>
            _changeQuickViewCommand;

        private readonly DelegateCommand<DeviceViewFunctions?>
            _deviceViewFunctionCommand;

        private readonly DelegateCommand
            _sessionViewFunctionCommand;

        private ApplicationSession _session;

        private readonly ICommand _addGroupCommand;

        private string _statusBarMessage;

        private readonly IEventAggregator _eventAggregator;

        private TuneSubViews _tuneSubView;

        private readonly ShellViewChangedEvent _shellViewChangedEvent;

        private readonly TuneSubViewChangedEvent _tuneSubViewChangedEvent;

        /// <summary>
        /// The field is static, so one value is shared by every instance for the life of the
        /// process. CurrentSortOrder reads and writes it.
        /// </summary>
        private static CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum _currentSortOrder;
        #endregion Private Fields
        #region Constructor

        /// <summary>
        /// MEF calls this constructor with the imported services. Properties marked [Import], such
        /// as Session and the splitter providers, are set after it returns, so the constructor
        /// itself never reads them.
        /// </summary>
        [ImportingConstructor]
        public ShellViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, IFlyoutService flyoutService, DialogProvider dialogProvider, SelectedFeaturesSessionObserver selectedFeaturesObserver, ExportFactory<DropPresetsViewsCommand> dropPresetsViewsCommandFactory, AttachedDeviceSupervisors supervisors)
        {
            // Debug mode is decided before anything else. Any failure here, for example in the WMI
            // query, is logged through InsertErrorEvent and construction carries on, leaving
            // IsDebugMode unchanged.
            try
            {
                // Get the computer system info and convert it to a set of strings.
                ManagementObjectSearcher computerInformation = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystemProduct");
                List<string> computerInformationArray = new List<string>();
                foreach (ManagementObject queryObj in computerInformation.Get())
                {
                    // Collects the UUID property of every Win32_ComputerSystemProduct instance.
                    // Debug mode turns on if any of them appears in the fixed list below.
                    computerInformationArray.Add(queryObj["UUID"].ToString());
                }

                // Get a list of computers that are registered in test mode
                var checkForDevMode = computerInformationArray.Select(x => x).Intersect(new string[] {
                            "00000000-0000-0000-0000-000000000001",
                            "00000000-0000-0000-0000-000000000002",
                            "00000000-0000-0000-0000-000000000003",
                            "00000000-0000-0000-0000-000000000004"
                        });

                // Turn on dev mode, if the computers hardware UUID is registered.
                CurrentSessionConfiguration.IsDebugMode = checkForDevMode.Any();
            }
            catch (Exception e)
            {
                // The null-conditional operators let this logging step run without an aggregator,
                // in which case the error is silently dropped.
                eventAggregator?.GetEvent<InsertErrorEvent>()?.Publish(new LogInformation
                {
                    Title = "Error thrown calculating dev mode",
                    Details = $"Exception thrown while trying to see if we should turn on dev mode. [Exception: {e}]",
                });
            }

            _supervisors = supervisors;
            _flyoutService = flyoutService;
            _selectedFeaturesObserver = selectedFeaturesObserver;
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;

            //Intialize shell views
            regionManager.RegisterViewWithRegion(RegionNames.RightWindowCommandsRegion,
                typeof(ShellRightTitlebarCommandsView));

            // Five flyout views share the single FlyoutRegion. SetUIScale later passes a scale
            // transform for the flyouts to _flyoutService.
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(OutputFlyoutView));
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(ShellSettingsFlyoutView));
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(AboutView));
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(UpdatesView));
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(BackgroundTasksView));

            // The handler redirects the view when the signed-in user changes and refreshes
            // IsUserSignIn.
            CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;

            // The fields are set directly rather than through View and TuneSubView, whose setters
            // publish only on a change. The explicit Publish calls below therefore announce the
            // starting state.
            _view = ShellViews.SetupDeviceView;
            _tuneSubView = TuneSubViews.TuneView;
            _shellViewChangedEvent = _eventAggregator.GetEvent<ShellViewChangedEvent>();
            _shellViewChangedEvent.Publish(_view);

            _tuneSubViewChangedEvent = _eventAggregator.GetEvent<TuneSubViewChangedEvent>();
            _tuneSubViewChangedEvent.Publish(_tuneSubView);

            _showTuneCommand = new DelegateCommand(ShowTuneView);
            _showGroupMixerCommand = new DelegateCommand(ShowGroupMixer);
            _showPerformModeCommand = new DelegateCommand(ShowPerformView);
            _showNetworkCommand = new DelegateCommand(ShowNetworkViews);
            _showModulePresetsCommand = new DelegateCommand(ShowOldModulePresetsViews);
            _showDevicePresetsCommand = new DelegateCommand(ShowUserPresetsViews);
            // Each CreateExport call yields a new DropPresetsViewsCommand. The lambdas defer to
            // the Show methods, so the view switch happens when the command runs.
            _showOemModulePresetsCommand = dropPresetsViewsCommandFactory.CreateExport().Value;
            _showOemModulePresetsCommand.ExecuteAction = () => ShowOemDevicePresetsViews();
            _showUserModulePresetsCommand = dropPresetsViewsCommandFactory.CreateExport().Value;
            _showUserModulePresetsCommand.ExecuteAction = () => ShowUserModulePresetsViews();
            _setupDeviceCommand = new DelegateCommand(ShowSetupDeviceView);
            _showMultiDeviceFirmwareUpdateCommand = new DelegateCommand(ShowMultiDeviceFirmwareUpdateView);

            // Initialize sets _isInitialized, so after the first run this can-execute test returns
            // false.
            _initializeCommand = new DelegateCommand(Initialize, () => !_isInitialized);

            _addGroupCommand = new DelegateCommand(AddGroup);
            // These subscriptions use Prism's default publisher thread, so ShowTuneView runs on
            // whatever thread publishes. The group, preset and focus subscriptions below ask for
            // the UI thread instead.
            eventAggregator.GetEvent<AllGroupsReturnedToPoolEvent>().Subscribe(() => ShowTuneView());
            eventAggregator.GetEvent<InputChannelSelectedEvent>().Subscribe(p => ShowTuneView());
            eventAggregator.GetEvent<OutputChannelSelectedEvent>().Subscribe(P => ShowTuneView());
            eventAggregator.GetEvent<MultiOutputChannelsSelectedEvent>().Subscribe(P => ShowTuneView());
            eventAggregator.GetEvent<MultiInputChannelsSelectedEvent>().Subscribe(P => ShowTuneView());
            eventAggregator.GetEvent<GroupSelectedEvent>().Subscribe(P => ShowGroupsView(), ThreadOption.UIThread);

            eventAggregator
                .GetEvent<ShowUserPresetsViewEvent>()
                .Subscribe(() => ShowUserModulePresetsViews(), ThreadOption.UIThread);

            eventAggregator
                .GetEvent<ShowOemPresetsViewEvent>()
                .Subscribe(() => ShowOemDevicePresetsViews(), ThreadOption.UIThread);

            // Stores the chosen quick view on the session when a session has been imported, then
            // publishes the view and logs the button press.
            _changeQuickViewCommand =
                new DelegateCommand<DriveModuleQuickView?>(view =>
                {
                    // A null view is ignored: nothing is stored, published or logged.
                    if (view == null) return;

                    if (Session != null && view != null)
                    {
                        Session.DriveModuleQuickView = (DriveModuleQuickView)view;
                    }
                    // Publishes even when Session is null. _quickViewChangedEventer is only set
                    // in Initialize, so this command fails with a null reference if it runs
                    // before InitializeCommand.
                    _quickViewChangedEventer.Publish((DriveModuleQuickView)view);
                    CountlyAnalytics.ButtonPress.LogButtonPress($"TuneQuickView {view}", $"Quick view changed to {view}");
                });

            _deviceViewFunctionCommand =
                new DelegateCommand<DeviceViewFunctions?>(button =>
                {
                    // The nullable value is cast straight to DeviceViewFunctions, so the rest of
                    // the lambda works with a plain enum value.
                    var val = (DeviceViewFunctions)button;

                    // Deleting and resetting a device need the user's confirmation first. Every
                    // other function is published and logged at once.
                    var isDangerousCommand = new[]
                    {
                        DeviceViewFunctions.DeleteDevice,
                        DeviceViewFunctions.ResetDevice
                    }.Contains(val);
                    if (!isDangerousCommand)
                    {
                        _deviceViewFunctionCalledEventer.Publish(val);
                        CountlyAnalytics.ButtonPress.LogButtonPress($"DeviceViewFunction {val}", $"Device view function called {val}");
                    }
                    else
                    {
                        SafeGuiInvoker.TryInvoke(async () =>
                        {
                            // Splits before each capital letter and rejoins the parts with spaces.
                            // DeleteDevice splits into "", "Delete" and "Device", so label becomes
                            // " Delete Device". That leading space makes the message read "Are you
                            // sure you want to Delete Device?".
                            string label = String.Join(" ", Regex.Split(val.ToString(), @"(?=[A-Z])"));
                            var result = await dialogProvider.ShowMessageAsync(
                                                                cueResourceName: "Confirm action",
                                                                messageResourceName: "Are you sure you want to" + label + "?",
                                                                style: MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative);

                            // Only an explicit Affirmative result lets the action through; any
                            // other result, including a cancel, stops it.
                            if (result == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative)
                            {
                                _deviceViewFunctionCalledEventer.Publish(val);
                                CountlyAnalytics.ButtonPress.LogButtonPress($"DeviceViewFunction {val}", $"Device view function called {val}");
                            }

                        }, true);
                    }
                });

            // Publishes SessionSelectedEvent with no payload. Like the two commands above, it
            // relies on Initialize having fetched its event.
            _sessionViewFunctionCommand =
                new DelegateCommand(() =>
                {
                    _sessionViewFunctionCalledEventer.Publish();
                    CountlyAnalytics.ButtonPress.LogButtonPress("Session view", "Show session view");

                });

            // Focus requests from other parts switch the shell to the matching view on the UI
            // thread, so the item can then be shown there.
            eventAggregator.GetEvent<BringDeviceIntoFocusInDeviceSetupViewEvent>()
                 .Subscribe((p) => ShowSetupDeviceView(), ThreadOption.UIThread);
            eventAggregator.GetEvent<BringInputChannelIntoFocusInTuneViewEvent>()
                 .Subscribe(p => ShowTuneView(), ThreadOption.UIThread);

            eventAggregator.GetEvent<BringOutputChannelIntoFocusInTuneViewEvent>()
                 .Subscribe(p => ShowTuneView(), ThreadOption.UIThread);

            // Keeps the sort order and the UI scale in step with the static configuration.
            CurrentSessionConfiguration.StaticPropertyChanged += OnStaticPropertyChanged;
            _supervisors.AvailabilityChanged += Supervisors_AvailabilityChanged;
            // If the virtual supervisor already exists, attaching happens now. Otherwise it waits
            // for the AvailabilityChanged subscription above to fire.
            if (_supervisors.Virtual != null)
            {
                AttachToSupervisor();
            }

        }

        /// <summary>
        /// Only two kinds of change matter here. A sort order change is copied into
        /// CurrentSortOrder, and either scale property reapplies the scale to the flyouts. Other
        /// property names are ignored.
        /// </summary>
        private void OnStaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CurrentSessionConfiguration.CurrentSortOrder))
            {
                CurrentSortOrder = CurrentSessionConfiguration.CurrentSortOrder;
            }
            else if (e.PropertyName == nameof(CurrentSessionConfiguration.UIScaleRatio) ||
                e.PropertyName == nameof(CurrentSessionConfiguration.UIScalePercent))
            {
                SetUIScale();
            }
        }

        private void SetUIScale()
        {
            // The same factor is used for X and Y, so the flyouts keep their proportions.
            var uiScale = CurrentSessionConfiguration.CalculatedUIScale();
            _flyoutService.ScaleFlyouts(new ScaleTransform(uiScale, uiScale));
        }

        /// <summary>
        /// Custom users are always redirected, while OEM users are redirected only when the modules
        /// view is showing. Sign-ins by any other user type leave the view as it is.
        /// </summary>
        private void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            if ((View == ShellViews.ModulesView && e.ToUser.UserType == AuthorisedUserType.OEM) ||
                (e.ToUser.UserType == AuthorisedUserType.Custom))
            {
                // Under an attached debugger or in debug mode, the two user preset views are
                // shown, and both end with View set to TimeSyncView. Otherwise the shell falls
                // back to device setup.
                if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
                {
                    ShowUserPresetsViews();
                    ShowUserModulePresetsViews();
                }
                else
                {
                    ShowSetupDeviceView();
                }
            }

            // This is raised on every session change, whether or not a redirect happened, because
            // IsUserSignIn reads the current principal.
            RaisePropertyChanged(nameof(IsUserSignIn));
        }

        #endregion Constructor

        [Import]
        public ApplicationSession Session
        {
            get => _session;

            // Goes through SetProperty so that bindings see a session imported after construction.
            internal set => SetProperty(ref _session, value);
        }

        [Import]
        public TuneViewGridSplitterPlacementProvider TuneViewSession { get; internal set; }
        [Import]
        public SetupViewGridSplitterPlacementProvider SetupViewSession { get; internal set; }


        public TuneSubViews TuneSubView
        {
            get => _tuneSubView;

            private set
            {
                // SetProperty returns false for an equal value, so re-selecting the current sub
                // view publishes nothing.
                if (SetProperty(ref _tuneSubView, value))
                {
                    _tuneSubViewChangedEvent.Publish(_tuneSubView);
                }
            }
        }

        public ShellViews View
        {
            get => _view;

            set
            {
                // Only a real change publishes ShellViewChangedEvent. When a method sets the same
                // view twice, as AddGroup does, the event goes out once.
                if (SetProperty(ref _view, value))
                {
                    _shellViewChangedEvent.Publish(_view);
                }
            }
        }

        public bool AnyDevicesOnline
        {
            get => _anyDeviceOnline;
            // Set from DevicesOnlineChanged. SetProperty skips the notification when the value has
            // not changed.
            set => SetProperty(ref _anyDeviceOnline, value);
        }

        public bool IsUserSignIn
        {
            // Returns true for every user type except OEM, Custom included.
            get => CurrentUserSecuityPrincipal.UserType != AuthorisedUserType.OEM;
        }

        public string StatusBarMessage
        {
            get => _statusBarMessage;

            private set => SetProperty(ref _statusBarMessage, value);
        }

        #region Properties

        public ICommand ChangeQuickViewCommand => _changeQuickViewCommand;

        public ICommand DeviceViewFunctionCommand => _deviceViewFunctionCommand;

        public ICommand SessionViewFunctionCommand => _sessionViewFunctionCommand;

        /// <summary>
        /// Runs Initialize once. Commands exposed here that publish events depend on it having run
        /// first.
        /// </summary>
        public ICommand InitializeCommand => _initializeCommand;

        public ICommand ShowPerformModeCommand => _showPerformModeCommand;

        public ICommand ShowNetworkCommand => _showNetworkCommand;

        public ICommand ShowModulePresetsCommand => _showModulePresetsCommand;

        public ICommand ShowDevicePresetsCommand => _showDevicePresetsCommand;

        public ICommand SetupDeviceCommand => _setupDeviceCommand;

        public ICommand ShowMultiDeviceFirmwareUpdateCommand => _showMultiDeviceFirmwareUpdateCommand;

        public ICommand ShowTuneCommand => _showTuneCommand;

        public ICommand ShowGroupMixerCommand => _showGroupMixerCommand;

        public ICommand AddGroupCommand => _addGroupCommand;

        public ICommand ShowUserModulePresetsCommand => _showUserModulePresetsCommand;

        public ICommand ShowOemModulePresetsCommand => _showOemModulePresetsCommand;
        #endregion Properties

        #region Private Methods

        #region Commands

        /// <summary>
        /// Wraps the static _currentSortOrder. Its setter also notifies SortButtonToolTip, which is
        /// derived from it.
        /// </summary>
        public CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum CurrentSortOrder
        {
            get => _currentSortOrder;
            private set
            {
                if (_currentSortOrder == value)
                {
                    // No need to re-raise if the value's identical.  Avoids a double
                    // re-raise when we originate changes
                    return;
                }
                _currentSortOrder = value;
                // With no argument, BindableBase takes the caller's name, so this notifies
                // CurrentSortOrder itself.
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(SortButtonToolTip));
            }
        }

        public string SortButtonToolTip
        {
            get
            {
                // Default and any value not listed below share the generic text. For example,
                // IPDescending yields "Sort by ip address descending".
                switch (CurrentSortOrder)
                {
                    case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.Default:
                    default:
                        return "Sort devices";

                    case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.NameAscending:
                        return "Sort by name ascending";

                    case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.NameDescending:
                        return "Sort by name descending";

                    case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.IPAscending:
                        return "Sort by ip address ascending";

                    case CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum.IPDescending:
                        return "Sort by ip address descending";
                }
            }
        }

        /// <summary>
        /// Navigates the Tune regions and passes AddGroup=true to the explorer and its floating
        /// commands. ShowGroupsView then switches to the group sub view and to TuneView before
        /// AddNewGroupRequestEvent is published. The later View assignment finds TuneView already
        /// set, so no second ShellViewChangedEvent goes out.
        /// </summary>
        private void AddGroup()
        {
            _regionManager.RequestNavigate(RegionNames.TuneFeatureDetailRegion, new Uri("Tune.Module.Workspace", UriKind.Relative));

            // The same parameters object goes to both explorer navigations, so each target
            // receives the AddGroup flag.
            var parameters = new NavigationParameters { { "AddGroup", true } };
            _regionManager.RequestNavigate(RegionNames.TuneExplorerRegion, new Uri("Tune.Modules.Explorer", UriKind.Relative), parameters);
            _regionManager.RequestNavigate(RegionNames.TuneExplorerFloatingCommandsRegion, new Uri("Tune.Modules.Explorer.Floating.Commands", UriKind.Relative), parameters);

            ShowGroupsView();

            _eventAggregator.GetEvent<AddNewGroupRequestEvent>().Publish();
            View = ShellViews.TuneView;
            CountlyAnalytics.ButtonPress.LogButtonPress("AddGroup", "Add group in tune view");
        }

        /// <summary>
        /// Republishing the observer's selected device lets the setup view pick it up again. When
        /// nothing is selected, only the view changes.
        /// </summary>
        private void ShowSetupDeviceView()
        {
            View = ShellViews.SetupDeviceView;

            if (_selectedFeaturesObserver.SelectedDevice != null)
            {
                _eventAggregator.GetEvent<DeviceSelectedEvent>().Publish(_selectedFeaturesObserver.SelectedDevice);
            }

            CountlyAnalytics.ButtonPress.LogButtonPress("SetupView", "Show Setup View");
        }

        /// <summary>
        /// Fills the firmware update and device explorer regions before switching views. Unlike
        /// ShowSetupDeviceView, it republishes no selected device.
        /// </summary>
        private void ShowMultiDeviceFirmwareUpdateView()
        {
            _regionManager.RequestNavigate(RegionNames.MultiDeviceFirmwareUpdateRegion, new Uri("Multi.Device.Firmware.Update.Workspace", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.DevicesExplorerRegion, new Uri("AllDevicesView", UriKind.Relative));
            View = ShellViews.SetupDeviceView;
            CountlyAnalytics.ButtonPress.LogButtonPress("MultiDeviceFirmwareUpdate", "Show Multi Device Firmware Update View");
        }

        /// <summary>
        /// TuneSubView is set before View, so TuneSubViewChangedEvent is published before
        /// ShellViewChangedEvent. This method is called on GroupSelectedEvent and from AddGroup.
        /// </summary>
        private void ShowGroupsView()
        {
            TuneSubView = TuneSubViews.GroupView;
            _regionManager.RequestNavigate(RegionNames.TuneFeatureDetailRegion, new Uri("Tune.Module.Workspace", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.TuneGroupDetailRegion, new Uri("Tune.Groups.Workspace", UriKind.Relative));
            View = ShellViews.TuneView;
            CountlyAnalytics.ButtonPress.LogButtonPress("GroupView", "Show Groups View");
        }

        /// <summary>
        /// Works like ShowGroupsView but also refills both explorer regions, and it publishes
        /// ShowGroupMixerEvent after the view switch.
        /// </summary>
        private void ShowGroupMixer()
        {
            TuneSubView = TuneSubViews.GroupView;
            _regionManager.RequestNavigate(RegionNames.TuneGroupDetailRegion, new Uri("Tune.Groups.Workspace", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.TuneExplorerRegion, new Uri("Tune.Modules.Explorer", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.TuneExplorerFloatingCommandsRegion, new Uri("Tune.Modules.Explorer.Floating.Commands", UriKind.Relative));
            View = ShellViews.TuneView;
            _eventAggregator.GetEvent<ShowGroupMixerEvent>().Publish();
            CountlyAnalytics.ButtonPress.LogButtonPress("GroupMixer", "Show Group Mixer View");
        }

        /// <summary>
        /// Target of most selection and focus events wired in the constructor. The three region
        /// requests are repeated on every call, even when the Tune view is already showing.
        /// </summary>
        private void ShowTuneView()
        {
            TuneSubView = TuneSubViews.TuneView;
            _regionManager.RequestNavigate(RegionNames.TuneFeatureDetailRegion, new Uri("Tune.Module.Workspace", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.TuneExplorerRegion, new Uri("Tune.Modules.Explorer", UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.TuneExplorerFloatingCommandsRegion, new Uri("Tune.Modules.Explorer.Floating.Commands", UriKind.Relative));
            View = ShellViews.TuneView;

            CountlyAnalytics.ButtonPress.ViewButtonPress("Tune View");
        }

        /// <summary>
        /// The OEM and user preset methods load the same explorer view and differ only in the
        /// workspace placed in the detail region.
        /// </summary>
        private void ShowOemDevicePresetsViews()
        {
            _regionManager.RequestNavigate(
                RegionNames.ModulePresetsExplorerRegion,
                new Uri("ModulePreset.Explorer.View", UriKind.Relative));

            _regionManager.RequestNavigate(
              RegionNames.ModulePresetsFeatureDetailRegion,
               new Uri("OemModulePreset.Workspace.View", UriKind.Relative));

            View = ShellViews.ModulesView;
            CountlyAnalytics.ButtonPress.ViewButtonPress("Oem Module Presets");
        }

        private void ShowUserModulePresetsViews()
        {
            _regionManager.RequestNavigate(
                RegionNames.ModulePresetsExplorerRegion,
                new Uri("ModulePreset.Explorer.View", UriKind.Relative));

            _regionManager.RequestNavigate(
              RegionNames.ModulePresetsFeatureDetailRegion,
               new Uri("UserModulePreset.Workspace.View", UriKind.Relative));

            View = ShellViews.TimeSyncView;
            CountlyAnalytics.ButtonPress.ViewButtonPress("User Module Presets");
        }

        /// <summary>
        /// Only the networks explorer region is navigated before the view switch.
        /// </summary>
        private void ShowNetworkViews()
        {
            _regionManager.RequestNavigate(
                RegionNames.NetworksExplorerRegion,
                new Uri("NetworkConfig.Explorer.View", UriKind.Relative));

            View = ShellViews.NetworkView;
            CountlyAnalytics.ButtonPress.ViewButtonPress("Network view");
        }

        /// <summary>
        /// Uses the same explorer as the other preset methods but loads the plain ModulePreset
        /// workspace.
        /// </summary>
        private void ShowOldModulePresetsViews()
        {
            _regionManager.RequestNavigate(
                RegionNames.ModulePresetsExplorerRegion,
                new Uri("ModulePreset.Explorer.View", UriKind.Relative));

            _regionManager.RequestNavigate(
              RegionNames.ModulePresetsFeatureDetailRegion,
               new Uri("ModulePreset.Workspace.View", UriKind.Relative));

            View = ShellViews.TimeSyncView;
            CountlyAnalytics.ButtonPress.ViewButtonPress("OLD User Module Presets");
        }

        /// <summary>
        /// Changes only the view, without navigating any region.
        /// </summary>
        private void ShowUserPresetsViews()
        {
            View = ShellViews.TimeSyncView;
            CountlyAnalytics.ButtonPress.ViewButtonPress("OLD User Presets");
        }

        /// <summary>
        /// Fills the drives explorer and detail regions before switching to PerformView.
        /// </summary>
        private void ShowPerformView()
        {
            _regionManager.RequestNavigate(
                RegionNames.DrivesExplorerRegion,
                new Uri("DriveModulesExplorer", UriKind.Relative));

            _regionManager.RequestNavigate(
                RegionNames.DriveFeatureDetailRegion,
                new Uri("DriveModulesWorkspace", UriKind.Relative));

            View = ShellViews.PerformView;
            CountlyAnalytics.ButtonPress.ViewButtonPress("Perform View");
        }

        #endregion Commands

        #endregion Private Methods

        #region Initialization
        /// <summary>
        /// Marks itself done first, so InitializeCommand cannot run it again. It then fetches the
        /// three events that the quick-view, device-function and session commands publish, opens
        /// the setup view and applies the UI scale.
        /// </summary>
        private void Initialize()
        {
            _isInitialized = true;
            // Reads the stored sort order so the tooltip is correct before any change event
            // arrives.
            CurrentSortOrder = CurrentSessionConfiguration.CurrentSortOrder;

            _quickViewChangedEventer = _eventAggregator.GetEvent<DriveModuleQuickViewChangedEvent>();
            _deviceViewFunctionCalledEventer = _eventAggregator.GetEvent<DeviceViewFunctionCalledEvent>();
            _sessionViewFunctionCalledEventer = _eventAggregator.GetEvent<SessionSelectedEvent>();


            // Runs ShowSetupDeviceView through its command. That sets the setup view and
            // republishes any selected device.
            _setupDeviceCommand.Execute();
            AdjustScaleForResolution();
        }

        /// <summary>
        /// A stored ratio of 0 or 1 is replaced by a fit to a 1920x1080 target. Any other stored
        /// value is applied unchanged.
        /// </summary>
        private void AdjustScaleForResolution()
        {
            var uiScaleRatio = CurrentSessionConfiguration.UIScaleRatio;
            if (0 == uiScaleRatio || 1 == uiScaleRatio)
            {
                var screenWidth = SystemParameters.PrimaryScreenWidth;
                var screenHeight = SystemParameters.PrimaryScreenHeight;
                var targetWidth = 1920 * 1F;
                var targetHeight = 1080 * 1F;

                // On a 1366x768 screen, width gives about 0.7115 and height about 0.7111, so the
                // smaller value is used. A 2560x1440 screen gives 1.333, which the cap below cuts
                // to 1, so the UI is never enlarged.
                var ratioWidth = screenWidth / targetWidth;
                var ratioHeight = screenHeight / targetHeight;

                uiScaleRatio = Math.Min(ratioWidth, ratioHeight);

                if (uiScaleRatio > 1)
                    uiScaleRatio = 1;
            }

            // Hands the ratio back to the configuration. If that raises UIScaleRatio or
            // UIScalePercent, OnStaticPropertyChanged rescales the flyouts.
            CurrentSessionConfiguration.SetUIScale(uiScaleRatio);
        }
        #endregion

        #region Subscriptions
        /// <summary>
        /// Runs when supervisors become available. AttachToSupervisor removes this handler, so
        /// attaching happens only once.
        /// </summary>
        private void Supervisors_AvailabilityChanged(object sender, EventArgs e)
        {
            AttachToSupervisor();
        }

        private void AttachToSupervisor()
        {
            // Removing the handler first keeps the attach one-time, whether it was reached from
            // the constructor or from AvailabilityChanged.
            _supervisors.AvailabilityChanged -= Supervisors_AvailabilityChanged;

            // The virtual and the physical supervisor each get the same four handlers. Any of
            // these events rechecks whether devices are online.
            var supervisor = _supervisors.Virtual;
            supervisor.NewDeviceFound += DevicesOnlineChanged;
            supervisor.TerminateDevice += DevicesOnlineChanged;
            supervisor.NewFallbackDeviceFound += DevicesOnlineChanged;
            supervisor.FirmwareUpdateRequired += DevicesOnlineChanged;

            supervisor = _supervisors.Physical;
            supervisor.NewDeviceFound += DevicesOnlineChanged;
            supervisor.TerminateDevice += DevicesOnlineChanged;
            supervisor.NewFallbackDeviceFound += DevicesOnlineChanged;
            supervisor.FirmwareUpdateRequired += DevicesOnlineChanged;
        }

        /// <summary>
        /// Ignores the sender and the arguments and recomputes from _supervisors.AnyDevices, so the
        /// result is the same whichever supervisor or event fired.
        /// </summary>
        private void DevicesOnlineChanged(object sender, EventArgs e)
        {
            AnyDevicesOnline = _supervisors.AnyDevices;
        }
        #endregion

    }
}
