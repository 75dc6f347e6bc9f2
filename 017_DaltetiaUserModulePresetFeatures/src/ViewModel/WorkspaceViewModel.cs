/*
 * Keeps the user module preset workspace state for binding: whether the workspace is ready,
 * whether the repository commit panel is shown, and whether the selected device is unavailable.
 * Event aggregator messages drive readiness and the commit panel, and the shared selection state
 * feeds SelectionChanged. SelectionChanged works out the selected device list, the last drive
 * module and a single device whose status events the class watches. The start command sends the
 * main region to the bootstrap view unless a repository view is active. Dispose undoes the
 * subscriptions and detaches from the watched device.
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;
using Daltetia.UserModulePreset.Features.Module.Views;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using Daltetia.Host.Infrastructure;
using System.Linq;
using Prism.Regions;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.ModuleConfig;
using Daltetia.IO;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Prism.Events;
namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// With the Shared creation policy, MEF hands every importer of WorkspaceViewModel the same
    /// instance, so all of them see one selection and panel state.
    /// </summary>
    [Export(typeof(WorkspaceViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class WorkspaceViewModel : BindableBase, IDisposable
    {
        readonly DelegateCommand _startCommand;

        readonly IEventAggregator _eventAggregator;
        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        /// <summary>
        /// Set by Dispose(bool) so that a second Dispose call returns at once.
        /// </summary>
        private bool _isDisposed = false;

        private bool _isReady;
        private readonly IRegionManager _regionManager;
        private List<IDevice> _selectedDevices;
        private DriveModule _lastSelectedDriveModule;
        private bool _showRepositoryCommitView = false;
        private bool _deviceUnavailable;
        /// <summary>
        /// The one device whose status events are attached; it changes only through
        /// SetSelectedDevice, which keeps attaching and detaching paired.
        /// </summary>
        private IDevice _selectedDevice;

        [ImportingConstructor]

        public WorkspaceViewModel(
               IRegionManager regionManager,
            IEventAggregator eventAggregator, 
              BootStrapViewModel bootStrap,
            IDeviceModuleSelectionState deviceModuleSelectionState
             )
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;

            _eventAggregator.GetEvent<AllLibrariesRemovedEvent>().Subscribe(AllLibrariesRemoved, ThreadOption.UIThread);
            // IsReady goes true when the workspace reports ready and back to false in
            // AllLibrariesRemoved.
            _eventAggregator.GetEvent<WorkSpaceReadyEvent>().Subscribe(() => { IsReady = true; }, ThreadOption.UIThread);
            // The four show events share one handler: a non-null payload opens the commit panel,
            // and a null one closes it. All handlers run on the UI thread, so the bound properties
            // change there.
            _eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Subscribe(NotNullShowRespositoryCommitView, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Subscribe(NotNullShowRespositoryCommitView, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Subscribe(NotNullShowRespositoryCommitView, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ShowRepositoryToModulePresetsEvent>().Subscribe(NotNullShowRespositoryCommitView, ThreadOption.UIThread);
            _eventAggregator.GetEvent<RepositoryCommitEvent>().Subscribe(HideRepositoryCommitView, ThreadOption.UIThread);


            _deviceModuleSelectionState = deviceModuleSelectionState;
            _deviceModuleSelectionState.SelectionChanged += SelectionChanged;
            // Saving the selected device's memory to the library opens the commit panel; with no
            // device selected the subscribers hide it again.
            SaveDeviceMemoryToRepositoryCommand = new DelegateCommand(() => _eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Publish(_selectedDevice));




            _startCommand = new DelegateCommand(() =>
            {
                // Only the views currently active in the bottom region are checked; any
                // RepositoryView there blocks the navigation.
                var activeViews = _regionManager.Regions["user.preset.epo.levels.bottom"].ActiveViews;
                if (!activeViews.OfType<RepositoryView>().Any())
                {
                    _regionManager.RequestNavigate("user.preset.all.region", new Uri("user.Preset.BootStrap.View", UriKind.Relative));
                }



            });





        }

        /// <summary>
        /// The payload is ignored: a commit always closes the panel and publishes false for the
        /// loading event.
        /// </summary>
        void HideRepositoryCommitView(bool obj)
        {
            ShowRepositoryCommitView = false;
            _eventAggregator.GetEvent<DevicePresetLoadingEvent>().Publish(false);
        }
        /// <summary>
        /// Generic so one method can take each show event's payload type. For example, if the save
        /// command publishes with no device selected, t is null, so the panel closes and loading
        /// false is published.
        /// </summary>
        void NotNullShowRespositoryCommitView<T>(T t)
        {
            var notNull = t != null;
            ShowRepositoryCommitView = notNull;
            _eventAggregator.GetEvent<DevicePresetLoadingEvent>().Publish(notNull);
        }





       /// <summary>
       /// Works out the selection for each mode. In Device mode, the watched device is the first of
       /// the list. In DriveModule mode, it is the SourceDevice of the last module. For example,
       /// modules [A, B] with B from device D give LastSelectedDriveModule B and watched device D.
       /// Any other mode clears both and watches nothing.
       /// </summary>
       void SelectionChanged(object sender, IDeviceModuleSelectionState currentSelectionState)
        {
            
            IDevice selectedDevice = null;

            if (currentSelectionState.CurrentSelectionMode == SelectionMode.Device)
            {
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

            SetSelectedDevice(selectedDevice);
        }


 void SetSelectedDevice(IDevice device)
        {
            // Returning early for the same reference keeps the handlers from being attached twice,
            // but it also skips the status refresh below.
            if (ReferenceEquals(_selectedDevice, device)) return;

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
                // Terminated shares the Unavailable handler, so a terminated device also shows as
                // unavailable.
                _selectedDevice.Terminated += Device_Unavailable;
                _selectedDevice.DeviceDisconnected += Device_Disconnected;
            }

            // Refreshes DeviceUnavailable at once from the new device's IsUnavailable, or to false
            // when none is selected.
            UpdateDeviceUnavailableStatus();
        }
   

    

        /// <summary>
        /// Disconnected, Unavailable and Terminated set DeviceUnavailable to true, and Ready sets
        /// it to false. Each one goes through SafeGuiInvoker.TryInvoke with true as the second
        /// argument.
        /// </summary>
        void Device_Disconnected(object sender, DeviceDisconnectedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = true, true);
        }

        void Device_Ready(object sender, EventArgs e)
        {
   
            SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = false, true);
        }

        void Device_Unavailable(object sender, EventArgs e)
        {
   
            SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = true, true);
        }

     
        public List<IDevice> SelectedDevices
        {
            get => _selectedDevices;
            set
            {
                // LastSelectedObject is raised even when SetProperty finds no change, so each
                // selection event notifies it twice.
                SetProperty(ref _selectedDevices, value);
                RaisePropertyChanged(nameof(LastSelectedObject));
            }
        }

        void UpdateDeviceUnavailableStatus()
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
        /// The device list wins over the module, even when the list is empty. It is null in
        /// DriveModule mode, so the module is returned then. With no selection, the result is null.
        /// </summary>
        public object LastSelectedObject => SelectedDevices ?? (object)LastSelectedDriveModule;








        /// <summary>
        /// Unlike the start command, this navigates to the bootstrap view without checking for a
        /// repository view.
        /// </summary>
        void AllLibrariesRemoved()
        {
            _regionManager.RequestNavigate("user.preset.all.region", new Uri("user.Preset.BootStrap.View", UriKind.Relative));
            IsReady = false;
        }

        public ICommand StartCommand => _startCommand;

        public ICommand SaveDeviceMemoryToRepositoryCommand { get; }

        public bool IsReady
        {
            get => _isReady;
            set => SetProperty(ref _isReady, value);
        }
        public bool ShowRepositoryCommitView
        {
            get => _showRepositoryCommitView;
            set => SetProperty(ref _showRepositoryCommitView, value);
        }

        public bool DeviceUnavailable
        {
            get => _deviceUnavailable;
            set => SetProperty(ref _deviceUnavailable, value);
        }



        /// <summary>
        /// Removes the constructor's show, commit and library subscriptions and the selection
        /// handler, and detaches the watched device's four handlers. _isDisposed is set even when
        /// disposing is false.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (_isDisposed) return;

            if (disposing)
            {

                _eventAggregator.GetEvent<AllLibrariesRemovedEvent>().Unsubscribe(AllLibrariesRemoved);
                _eventAggregator.GetEvent<ShowDeviceMemoryToRepositoryEvent>().Unsubscribe(NotNullShowRespositoryCommitView);
                _eventAggregator.GetEvent<ShowModulePresetsToRepositoryEvent>().Unsubscribe(NotNullShowRespositoryCommitView);
                _eventAggregator.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Unsubscribe(NotNullShowRespositoryCommitView);
                _eventAggregator.GetEvent<ShowRepositoryToModulePresetsEvent>().Unsubscribe(NotNullShowRespositoryCommitView);
                _eventAggregator.GetEvent<RepositoryCommitEvent>().Unsubscribe(HideRepositoryCommitView);

                _deviceModuleSelectionState.SelectionChanged -= SelectionChanged;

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

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
