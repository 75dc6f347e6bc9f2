/*
 * Drives the main window's navigation. View names the active top-level screen and TuneSubView
 * names the tune sub-screen, and each Show method requests Prism region navigations before setting
 * these properties for the bindings. MEF builds one shared instance, whose constructor registers
 * the title bar and flyout views, creates the commands and subscribes to events that pull the
 * tune, groups or setup screen forward. RegionManager, Session and the selected-features observer
 * are member imports filled after construction. Initialize caches the events that two commands
 * publish, then opens Setup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Views;
using Daltetia.IO;
using Daltetia.Security;

namespace Daltetia.Host.ViewModel
{
    /// <summary>
    /// Shared creation gives every importer this same instance, so the constructor's registrations
    /// and subscriptions happen once per container.
    /// </summary>
    [Export(typeof(ShellViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ShellViewModel : BindableBase
    {
        #region Constructors

        /// <summary>
        /// Only these two services arrive as arguments. The [Import] members are injected after the
        /// constructor returns, which is why registration here uses the regionManager parameter
        /// rather than the RegionManager field.
        /// </summary>
        [ImportingConstructor]
        public ShellViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            #region Initialize the _eventAggregator

            _eventAggregator = eventAggregator;

            #endregion //Initialize the _eventAggregator

            #region Register Views

            //Title Bar
            regionManager.RegisterViewWithRegion(RegionNames.RightWindowCommandsRegion, typeof(ShellRightTitlebarCommandsView));

            //Flyout
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(OutputFlyoutView));
            // View discovery adds each of these three types to FlyoutRegion, so one region hosts
            // all the flyouts.
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(ShellSettingsFlyoutView));
            regionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(AboutView));

            #endregion //Register Views

            #region Subscribe to CurrentUserSecuityPrincipal.SessionChanged

            // SessionChanged is static, so this subscription keeps a reference to the shared
            // instance.
            CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;

            #endregion //Subscribe to CurrentUserSecuityPrincipal.SessionChanged

            // Writing the fields directly sets the start state, Setup and ChannelEq, without
            // raising PropertyChanged during construction.
            _view = ShellViews.Setup;
            _tuneSubView = TuneSubViews.ChannelEq;

            #region Create Commands

            _showTuneCommand = new DelegateCommand(ShowTuneView);
            _showGroupMixerCommand = new DelegateCommand(ShowGroupMixer);
            _showPerformModeCommand = new DelegateCommand(ShowPerformView);
            _showModulePresetsCommand = new DelegateCommand(ShowOldModulePresetsViews);
            _showUserModulePresetsCommand = new DelegateCommand(ShowUserModulePresetsViews);
            _showDevicePresetsCommand = new DelegateCommand(ShowUserPresetsViews);
            _showOemModulePresetsCommand = new DelegateCommand(ShowOemDevicePresetsViews);
            _setupDeviceCommand = new DelegateCommand(ShowSetupDeviceView);
            _showMultiDeviceFirmwareUpdateCommand = new DelegateCommand(ShowMultiDeviceFirmwareUpdateView);
            // The initialize command can execute only while _isInitialized is false, which
            // Initialize flips on its first run.
            _initializeCommand = new DelegateCommand(Initialize, () => !_isInitialized);
            _addGroupCommand = new DelegateCommand(AddGroup);

            // Channel selections switch to the tune screen on the publisher's thread, because no
            // ThreadOption is given. The group subscription below is marshalled to the UI thread
            // instead.
            _eventAggregator.GetEvent<InputChannelSelectedEvent>().Subscribe(p => ShowTuneView());
            _eventAggregator.GetEvent<OutputChannelSelectedEvent>().Subscribe(P => ShowTuneView());
            _eventAggregator.GetEvent<GroupSelectedEvent>().Subscribe(P => ShowGroupsView(), ThreadOption.UIThread);

            #endregion //Create Commands

            // A null parameter does nothing. Otherwise the value is stored on the session when one
            // is imported, and it is published only once Initialize has cached the event, since ?.
            // skips the call while the field is null.
            _changeQuickViewCommand = new DelegateCommand<DriveModuleQuickView?>(view =>
            {
                if (Session != null && view.HasValue)
                {
                    Session.DriveModuleQuickView = view.Value;
                }
                if (view.HasValue)
                {
                    _quickViewChangedEventer?.Publish(view.Value);
                }
            });

            _deviceViewFunctionCommand = new DelegateCommand<DeviceViewFunctions?>(button =>
            {
                // Publishes the pressed function through the event cached by Initialize.
                _deviceViewFunctionCalledEventer.Publish(button.Value);
            });

            //Show the setup view when a device is brought into focus there
            _eventAggregator.GetEvent<BringDeviceIntoFocusInDeviceSetupViewEvent>().Subscribe(
                p => ShowSetupDeviceView(), ThreadOption.UIThread);

            //Show the tune view so that the user can see the InputChannel directly
            _eventAggregator.GetEvent<BringInputChannelIntoFocusInTuneViewEvent>().Subscribe(
                p => ShowTuneView(), ThreadOption.UIThread);

            //Show the tune view so that the user can see the OutputChannel directly
            _eventAggregator.GetEvent<BringOutputChannelIntoFocusInTuneViewEvent>().Subscribe(
                p => ShowTuneView(), ThreadOption.UIThread);
        }

        #endregion //Constructors

        /// <summary>
        /// Forces a screen change when the new user is a Customer, or is a Guest while the OEM
        /// presets screen is open. For example, signing out to Guest from OemPresets with no
        /// debugger attached lands on Setup.
        /// </summary>
        private void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            if ((this.View == ShellViews.OemPresets && e.ToUser.UserType == AuthorisedUserType.Guest)
                        || e.ToUser.UserType == AuthorisedUserType.Customer)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    // With a debugger attached, the preset screens are shown instead, and View
                    // ends at UserPresets.
                    ShowUserPresetsViews();
                    ShowUserModulePresetsViews();
                }
                else
                {
                    ShowSetupDeviceView();
                }
            }
            // IsUserSignIn has no backing field, so its change is raised by hand on every session
            // change, whichever branch ran.
            RaisePropertyChanged("IsUserSignIn");
        }

        #region ViewModel Properties

        /// <summary>
        /// MEF fills this after construction, and the internal setter goes through SetProperty so
        /// bindings see the injected session.
        /// </summary>
        [Import]
        public ApplicationSession Session
        {
            get { return _session; }
            internal set { SetProperty(ref _session, value); }
        }

        public TuneSubViews TuneSubView
        {
            get => _tuneSubView;
            // Only this class's Show methods change the sub-view, and SetProperty raises
            // PropertyChanged only when the value differs.
            private set => SetProperty(ref _tuneSubView, value);
        }

        public ShellViews View
        {
            get => _view;
            // The setter is public, so code outside this class can also switch screens, and
            // SetProperty ignores assignments of the current value.
            set => SetProperty(ref _view, value);
        }

        public bool IsUserSignIn
        {
            // Computed from the static principal: true for every user type except Guest.
            get => CurrentUserSecuityPrincipal.UserType != AuthorisedUserType.Guest;

        }

        public string StatusBarMessage
        {
            get => _statusBarMessage;
            private set => SetProperty(ref _statusBarMessage, value);
        }

        public ICommand ChangeQuickViewCommand => _changeQuickViewCommand;
        public ICommand DeviceViewFunctionCommand => _deviceViewFunctionCommand;
        public ICommand InitializeCommand => _initializeCommand;

        public ICommand ShowPerformModeCommand => _showPerformModeCommand;

        public ICommand ShowModulePresetsCommand => _showModulePresetsCommand;

        public ICommand ShowUserModulePresetsCommand => _showUserModulePresetsCommand;

        public ICommand ShowDevicePresetsCommand => _showDevicePresetsCommand;

        public ICommand SetupDeviceCommand => _setupDeviceCommand;

        public ICommand ShowMultiDeviceFirmwareUpdateCommand => _showMultiDeviceFirmwareUpdateCommand;

        public ICommand ShowTuneCommand => _showTuneCommand;

        public ICommand ShowGroupMixerCommand => _showGroupMixerCommand;

        public ICommand AddGroupCommand => _addGroupCommand;
        public ICommand ShowOemModulePresetsCommand => _showOemModulePresetsCommand;

        #endregion //ViewModel Properties

        /// <summary>
        /// Steps run in this order: load the module workspace, open the explorer with an
        /// AddGroup=true navigation parameter, switch to the groups sub-screen, then publish
        /// AddNewGroupRequestEvent and show the tune screen.
        /// </summary>
        private void AddGroup()
        {
            RegionManager.RequestNavigate(RegionNames.TuneFeatureDetailRegion,
                new Uri("Tune.Module.Workspace", UriKind.Relative));

            // The explorer's navigation target receives this flag under the key AddGroup.
            var navigationParameter = new NavigationParameters { {"AddGroup", true }};
            RegionManager.RequestNavigate(RegionNames.TuneExplorerRegion,
                new Uri("Tune.Modules.Explorer", UriKind.Relative), navigationParameter);

            this.ShowGroupsView();
            _eventAggregator.GetEvent<AddNewGroupRequestEvent>().Publish();
            View = ShellViews.Tune;
        }

        #region ShowView Support Methods

        /// <summary>
        /// Republishing the current selection lets DeviceSelectedEvent subscribers show the device
        /// already chosen. With no selection, nothing is published.
        /// </summary>
        private void ShowSetupDeviceView()
        {
            View = ShellViews.Setup;

            //Show selected device
            if (_selectedFeaturesObserver.SelectedDevice != null)
            {
                _eventAggregator.GetEvent<DeviceSelectedEvent>()
                                .Publish(_selectedFeaturesObserver.SelectedDevice);
            }

        }

        /// <summary>
        /// Firmware update belongs to the setup screen: both its workspace and the all-devices
        /// explorer load before View becomes Setup.
        /// </summary>
        private void ShowMultiDeviceFirmwareUpdateView()
        {
            RegionManager.RequestNavigate(RegionNames.MultiDeviceFirmwareUpdateRegion,
                new Uri("Multi.Device.Firmware.Update.Workspace", UriKind.Relative));

            RegionManager.RequestNavigate(RegionNames.DevicesExplorerRegion,
                new Uri("AllDevicesView", UriKind.Relative));

            View = ShellViews.Setup;
        }

        /// <summary>
        /// Called by the GroupSelectedEvent subscription and by AddGroup. It loads both the module
        /// workspace and the groups workspace under the GroupChannelEq sub-view.
        /// </summary>
        private void ShowGroupsView()
        {
            TuneSubView = TuneSubViews.GroupChannelEq;

            RegionManager.RequestNavigate(RegionNames.TuneFeatureDetailRegion,
                new Uri("Tune.Module.Workspace", UriKind.Relative));

            RegionManager.RequestNavigate(RegionNames.TuneGroupDetailRegion,
                new Uri("Tune.Groups.Workspace", UriKind.Relative));

            View = ShellViews.Tune;
        }

        /// <summary>
        /// Unlike ShowGroupsView, this loads the explorer instead of the module workspace, and it
        /// announces ShowGroupMixerEvent only after View is Tune.
        /// </summary>
        private void ShowGroupMixer()
        {
            TuneSubView = TuneSubViews.GroupChannelEq;

            RegionManager.RequestNavigate(RegionNames.TuneGroupDetailRegion,
                new Uri("Tune.Groups.Workspace", UriKind.Relative));

            RegionManager.RequestNavigate(RegionNames.TuneExplorerRegion,
                 new Uri("Tune.Modules.Explorer", UriKind.Relative));

            View = ShellViews.Tune;
            _eventAggregator.GetEvent<ShowGroupMixerEvent>().Publish();
        }

        private void ShowTuneView()
        {
            TuneSubView = TuneSubViews.ChannelEq;

            RegionManager.RequestNavigate(RegionNames.TuneFeatureDetailRegion,
                new Uri("Tune.Module.Workspace", UriKind.Relative));

            RegionManager.RequestNavigate(RegionNames.TuneExplorerRegion,
                 new Uri("Tune.Modules.Explorer", UriKind.Relative));

            View = ShellViews.Tune;
        }

        /// <summary>
        /// The three preset methods share the explorer and differ only in the workspace loaded into
        /// the detail region and the View they set. OEM presets get OemPresets, while user and
        /// older module presets both get UserPresets.
        /// </summary>
        private void ShowOemDevicePresetsViews()
        {
            RegionManager.RequestNavigate(RegionNames.ModulePresetsExplorerRegion,
                new Uri("ModulePreset.Explorer.View", UriKind.Relative));

            RegionManager.RequestNavigate(RegionNames.ModulePresetsFeatureDetailRegion,
                new Uri("OemModulePreset.Workspace.View", UriKind.Relative));

            View = ShellViews.OemPresets;
        }

        private void ShowUserModulePresetsViews()
        {
            RegionManager.RequestNavigate(RegionNames.ModulePresetsExplorerRegion,
                new Uri("ModulePreset.Explorer.View", UriKind.Relative));

            RegionManager.RequestNavigate(RegionNames.ModulePresetsFeatureDetailRegion,
                new Uri("UserModulePreset.Workspace.View", UriKind.Relative));

            View = ShellViews.UserPresets;
        }

        private void ShowOldModulePresetsViews()
        {
            RegionManager.RequestNavigate(RegionNames.ModulePresetsExplorerRegion,
                new Uri("ModulePreset.Explorer.View", UriKind.Relative));

            RegionManager.RequestNavigate(RegionNames.ModulePresetsFeatureDetailRegion,
                new Uri("ModulePreset.Workspace.View", UriKind.Relative));

            View = ShellViews.UserPresets;
        }

        /// <summary>
        /// This requests no navigation, so the preset regions keep whatever content they last
        /// loaded.
        /// </summary>
        private void ShowUserPresetsViews()
        {
            View = ShellViews.UserPresets;
        }

        private void ClearRegion(string regionName)
        {
            // The views are copied to a list first, because removing items from the region while
            // enumerating its live Views collection would invalidate the enumerator.
            var region = RegionManager.Regions[regionName];
            var views = region.Views.ToList();
            views.ForEach(i => region.Remove(i));
        }

        private void ShowPerformView()
        {
            RegionManager.RequestNavigate(RegionNames.DrivesExplorerRegion,
                 new Uri("DriveModulesExplorer", UriKind.Relative));

            RegionManager.RequestNavigate(RegionNames.DriveFeatureDetailRegion,
                new Uri("DriveModulesWorkspace", UriKind.Relative));

            View = ShellViews.Perform;
        }

        #endregion //ShowView Support Methods

        #region Methods

        /// <summary>
        /// Sets the flag first so the command reports it cannot run again. It then caches the two
        /// events used by the quick-view and device-function commands, and finally runs the setup
        /// command to open Setup and republish the selected device.
        /// </summary>
        private void Initialize()
        {
            _isInitialized = true;
            _quickViewChangedEventer = _eventAggregator.GetEvent<DriveModuleQuickViewChangedEvent>();
            _deviceViewFunctionCalledEventer = _eventAggregator.GetEvent<DeviceViewFunctionCalledEvent>();

            _setupDeviceCommand.Execute();

        }

        #endregion //Methods

        #region Fields

        private readonly DelegateCommand _showPerformModeCommand;
        private readonly DelegateCommand _showModulePresetsCommand;
        private readonly DelegateCommand _showUserModulePresetsCommand;
        private readonly DelegateCommand _showDevicePresetsCommand;
        private readonly DelegateCommand _showOemModulePresetsCommand;
        private readonly DelegateCommand _setupDeviceCommand;
        private readonly DelegateCommand _showMultiDeviceFirmwareUpdateCommand;
        private readonly DelegateCommand _showTuneCommand;
        private readonly DelegateCommand _showGroupMixerCommand;

        /// <summary>
        /// This field import is distinct from the constructor parameter and stays null until MEF
        /// injects it. The Show methods that navigate all go through it.
        /// </summary>
        [Import]
        private IRegionManager RegionManager;

        [Import]
        public TuneViewGridSplitterPlacementProvider TuneViewSession { get; internal set; }

        [Import]
        public SetupViewGridSplitterPlacementProvider SetupViewSession { get; internal set; }

        /// <summary>
        /// Supplies SelectedDevice, which ShowSetupDeviceView republishes.
        /// </summary>
        [Import]
        private SelectedFeaturesSessionObserver _selectedFeaturesObserver;

        readonly ICommand _initializeCommand;
        bool _isInitialized = false;
        /// <summary>
        /// Both event fields stay null until Initialize runs.
        /// </summary>
        DriveModuleQuickViewChangedEvent _quickViewChangedEventer;
        DeviceViewFunctionCalledEvent _deviceViewFunctionCalledEventer;

        ShellViews _view;
        readonly DelegateCommand<DriveModuleQuickView?> _changeQuickViewCommand;
        readonly DelegateCommand<DeviceViewFunctions?> _deviceViewFunctionCommand;
        ApplicationSession _session;
        readonly ICommand _addGroupCommand;
        string _statusBarMessage;
        readonly IEventAggregator _eventAggregator;
        TuneSubViews _tuneSubView;

        #endregion //Fields
    }
}
