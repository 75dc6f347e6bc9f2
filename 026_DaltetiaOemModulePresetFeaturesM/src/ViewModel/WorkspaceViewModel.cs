/*
 * Holds the preset workspace's top-level state: whether it is ready, whether the repository commit
 * panel is shown, and whether the currently tracked device is unavailable. Aggregator events
 * arrive on the UI thread and toggle these flags, and each commit-panel change is mirrored into
 * DevicePresetLoadingEvent. A selection change is reduced to one tracked device, whose
 * availability events stay attached only while it is tracked, and to the selected devices or
 * module exposed for binding. Starting, removing all libraries, or switching to the default user
 * sends the All region back to the bootstrap view. Disposal detaches the handlers that were
 * attached by name.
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
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.OemModulePreset.Features.Module.Views;
using Daltetia.Security;
using IDevice = Daltetia.IO.IDevice;
using RegionNames = Daltetia.OemModulePreset.Features.Module.Views.RegionNames;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The shared creation policy gives one instance per MEF container, so every importer binds to
    /// the same flags and selection.
    /// </summary>
    [Export(typeof(WorkspaceViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class WorkspaceViewModel : BindableBase, IDisposable
    {
        private readonly DelegateCommand _startCommand;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        private bool _isDisposed;
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Set only while the selection mode is Device; null in every other mode.
        /// </summary>
        private List<IDevice> _selectedDevices;
        /// <summary>
        /// Set only in DriveModule mode, to the last selected module; null otherwise.
        /// </summary>
        private DriveModule _lastSelectedDriveModule;
        
        private bool _deviceUnavailable;
        

        private bool _showRepositoryCommitView = false;
        /// <summary>
        /// This is the device whose four availability events are attached. It changes only through
        /// SetSelectedDevice, so handlers never stay on a device that is no longer tracked.
        /// </summary>
        private IDevice _selectedDevice;

        public ICommand StartCommand => _startCommand;

        public ICommand SaveDeviceMemoryToRepositoryCommand { get; }

        private bool _isReady;
        /// <summary>
        /// Becomes true on WorkSpaceReadyEvent, and false when all libraries are removed or a
        /// session for a non-default user starts.
        /// </summary>
        public bool IsReady
        {
            get => _isReady;
            set => SetProperty(ref _isReady, value);
        }
        public bool ShowRepositoryCommitView
        {
            get => _showRepositoryCommitView;
            set => SetProperty(ref _showRepositoryCommitView , value);
        }

        public bool DeviceUnavailable
        {
            get => _deviceUnavailable;
            set => SetProperty(ref _deviceUnavailable, value);
        }

        [ImportingConstructor]
        public WorkspaceViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, BootStrapViewModel bootStrap, IDeviceModuleSelectionState deviceModuleSelectionState)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            // UIThread delivery lets these handlers set bound properties directly.
            _eventAggregator.GetEvent<AllLibrariesRemovedEvent>().Subscribe(AllLibrariesRemoved, ThreadOption.UIThread);
            _eventAggregator.GetEvent<WorkSpaceReadyEvent>().Subscribe(() => IsReady = true, ThreadOption.UIThread);
            // One generic handler serves all four show events, closed over each payload type;
            // Dispose passes the same closed methods so each unsubscribe matches its subscription.
            _eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Subscribe(NotNullShowRespositoryCommitView<IDevice>, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Subscribe(NotNullShowRespositoryCommitView<List<DeviceModulePresetsViewModel>>, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Subscribe(NotNullShowRespositoryCommitView<Folder>, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ShowRepositoryToModulePresetsEvent>().Subscribe(NotNullShowRespositoryCommitView<Tuple<PresetInfoViewModel, PresetViewModel>>, ThreadOption.UIThread);
            // Any commit hides the panel, whatever its bool payload.
            _eventAggregator.GetEvent<RepositoryCommitEvent>().Subscribe(HideRepositoryCommitView, ThreadOption.UIThread);
           
            

            _deviceModuleSelectionState = deviceModuleSelectionState;
            // Until the first SelectionChanged no device is tracked, so DeviceUnavailable stays
            // false and the save command publishes null.
            _deviceModuleSelectionState.SelectionChanged += SelectionChanged;
            // Saving the selected device's memory to the library opens the commit panel; with no
            // device selected the subscribers hide it again.
            SaveDeviceMemoryToRepositoryCommand = new DelegateCommand(() => _eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Publish(_selectedDevice));
            // Does nothing while a RepositoryView is active in the bottom repository region;
            // otherwise the All region is sent back to the bootstrap view.
            _startCommand = new DelegateCommand(() =>
            {

                var activeViews = _regionManager.Regions[RegionNames.RepoLevelsBottom].ActiveViews;
                if (!activeViews.OfType<RepositoryView>().Any())
                    _regionManager.RequestNavigate(RegionNames.All, new System.Uri(ViewNames.BootStrap, UriKind.Relative));

               
            });
            // The static event holds a reference to this instance, so the instance stays reachable
            // until Dispose detaches the handler.
            CurrentUserSecuityPrincipal.SessionChanged +=
                CurrentUserSecuityPrincipal_SessionChanged;
        }

        /// <summary>
        /// The bool payload is ignored; the loading event receives false so its listeners stay in
        /// step with the hidden panel.
        /// </summary>
        private void HideRepositoryCommitView(bool obj)
        {
            ShowRepositoryCommitView = false;
            _eventAggregator.GetEvent<DevicePresetLoadingEvent>().Publish(false);
        }

        /// <summary>
        /// IsReady then stays false until the next WorkSpaceReadyEvent.
        /// </summary>
        private void AllLibrariesRemoved()
        {
            // If we removed all the libraries then we need to reset the left nav
            _regionManager.RequestNavigate(RegionNames.All, new System.Uri(ViewNames.BootStrap, UriKind.Relative));
            IsReady = false;
        }

        /// <summary>
        /// For the default user, this navigates to bootstrap and leaves IsReady alone; for any
        /// other user type, it clears IsReady without navigating.
        /// </summary>
        private void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            if (CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.DefaultUser)
                _regionManager.RequestNavigate(RegionNames.All, new System.Uri(ViewNames.BootStrap, UriKind.Relative));
            else
                IsReady = false;
        }

        /// <summary>
        /// A null payload hides the panel and anything else shows it, and the same flag goes to
        /// DevicePresetLoadingEvent; for example, a non-null Folder from
        /// ShowRepositoryToDeviceMemoryEvent sets both to true.
        /// </summary>
        private void NotNullShowRespositoryCommitView<T>(T t)
        {
            bool showRepoCommitView = t != null;
            ShowRepositoryCommitView = showRepoCommitView;
            _eventAggregator.GetEvent<DevicePresetLoadingEvent>().Publish(showRepoCommitView);
        }

        /// <summary>
        /// Example: in DriveModule mode with modules A then B selected, SelectedDevices becomes
        /// null, LastSelectedDriveModule becomes B, and the tracked device becomes B's
        /// SourceDevice. Any mode other than Device or DriveModule clears both and tracks no
        /// device.
        /// </summary>
        private void SelectionChanged(object sender, IDeviceModuleSelectionState currentSelectionState)
        {
            IDevice selectedDevice = null;
            if (currentSelectionState.CurrentSelectionMode == SelectionMode.Device)
            {
                // Only the first of several selected devices is tracked for availability.
                SelectedDevices = currentSelectionState.SelectedDevices;
                LastSelectedDriveModule = null;
                selectedDevice = SelectedDevices?.FirstOrDefault();
            }
            else if (currentSelectionState.CurrentSelectionMode == SelectionMode.DriveModule)
            {
                SelectedDevices = null;
                LastSelectedDriveModule = currentSelectionState.SelectedModules.LastOrDefault();
                selectedDevice = LastSelectedDriveModule?.SourceDevice;
            }
            else
            {
                SelectedDevices = null;
                LastSelectedDriveModule = null;
            }

            // Runs after every branch, so a null device here detaches the previous device's
            // handlers.
            SetSelectedDevice(selectedDevice);
        }
        private void SetSelectedDevice(IDevice device)
        {
            // Reselecting the same device keeps the attached handlers and the current
            // DeviceUnavailable value.
            if (ReferenceEquals(_selectedDevice, device))
                return;

            // Detach before replacing, so events from the old device can no longer change
            // DeviceUnavailable.
            if (_selectedDevice != null)
            {
                _selectedDevice.Unavailable -= Device_Unavailable;
                _selectedDevice.Ready -= Device_Ready;
                _selectedDevice.Terminated -= Device_Unavailable;
                _selectedDevice.DeviceDisconnected -= Device_Disconnected;
            }
            _selectedDevice = device;
            if (_selectedDevice != null)
            {
                _selectedDevice.Unavailable += Device_Unavailable;
                _selectedDevice.Ready += Device_Ready;
                // Terminated reuses the Unavailable handler, so termination also marks the device
                // unavailable.
                _selectedDevice.Terminated += Device_Unavailable;
                _selectedDevice.DeviceDisconnected += Device_Disconnected;
            }
            // The events report only later changes, so the starting value is read from
            // IsUnavailable; no device means false.
            UpdateDeviceUnavailableStatus();
        }


    /// <summary>
    /// Disconnection, Unavailable and Terminated all set DeviceUnavailable to true; only Ready
    /// clears it.
    /// </summary>
    private void Device_Disconnected(object sender, DeviceDisconnectedEventArgs e)
    {
        SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = true, true);
    }

    private void Device_Ready(object sender, EventArgs e)
    {
        SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = false, true);
    }

    private void Device_Unavailable(object sender, EventArgs e)
    {
        SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = true, true);
    }

    public List<IDevice> SelectedDevices
    {
        get => _selectedDevices;
        set
        {
            // LastSelectedObject is derived from this list, so it is raised as well, even when
            // SetProperty saw no change.
            SetProperty(ref _selectedDevices, value);
            RaisePropertyChanged(nameof(LastSelectedObject));
        }
    }

    private void UpdateDeviceUnavailableStatus()
    {
        DeviceUnavailable = _selectedDevice?.IsUnavailable ?? false;
    }
    public DriveModule LastSelectedDriveModule
    {
        get => _lastSelectedDriveModule;
        set
        {
            SetProperty(ref _lastSelectedDriveModule, value);
            RaisePropertyChanged(nameof(LastSelectedObject));
        }
    }

    /// <summary>
    /// SelectionChanged never leaves both set, so this is the device list in Device mode, the
    /// module in DriveModule mode, and null otherwise.
    /// </summary>
    public object LastSelectedObject => (object)SelectedDevices ?? LastSelectedDriveModule;

    private void Dispose(bool disposing)
    {
        // _isDisposed turns repeat calls into no-ops.
        if (!_isDisposed)
        {
            if (disposing)
            {
                CurrentUserSecuityPrincipal.SessionChanged -=
                    CurrentUserSecuityPrincipal_SessionChanged;

                _deviceModuleSelectionState.SelectionChanged -= SelectionChanged;

                _eventAggregator.GetEvent<AllLibrariesRemovedEvent>().Unsubscribe(AllLibrariesRemoved);
                _eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Unsubscribe(NotNullShowRespositoryCommitView<IDevice>);
                _eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Unsubscribe(NotNullShowRespositoryCommitView<List<DeviceModulePresetsViewModel>>);
                _eventAggregator.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Unsubscribe(NotNullShowRespositoryCommitView<Folder>);
                _eventAggregator.GetEvent<ShowRepositoryToModulePresetsEvent>().Unsubscribe(NotNullShowRespositoryCommitView<Tuple<PresetInfoViewModel, PresetViewModel>>);
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Unsubscribe(HideRepositoryCommitView);


                // The tracked device's handlers are removed here because, once the selection
                // handler above is gone, SetSelectedDevice is no longer reached through selection
                // changes.
                if (_selectedDevice != null)
                {
                    _selectedDevice.Unavailable -= Device_Unavailable;
                    _selectedDevice.Ready -= Device_Ready;
                    _selectedDevice.Terminated -= Device_Unavailable;
                    _selectedDevice.DeviceDisconnected -= Device_Disconnected;
                }
            }
            _isDisposed = true;
        }
    }

    /// <summary>
    /// As an explicit implementation, this is reachable only through an IDisposable reference.
    /// </summary>
    void IDisposable.Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
}
