/*
 * Each navigation to the bootstrap view runs Start. For an OEM user, Start starts library
 * discovery, then either fills the repository, module, chart and device-memory regions or sends
 * the whole workspace to the no-libraries view. The two first-library events take the workspace
 * out of that screen through the same ShowLibraries path. Dispose removes those subscriptions, and
 * its flag makes later calls do nothing.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.ModuleConfig;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.OemModulePreset.Features.Module.Views;
using Daltetia.Security;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Brings the workspace up each time the bootstrap view is shown: with a master library of the
    /// signed-in OEM account it fills the repository regions, loads the libraries and announces the
    /// workspace ready; without one it shows the no-libraries screen until a first library is
    /// created or installed.
    /// </summary>
    [Export(typeof(BootStrapViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BootStrapViewModel : BindableBase, INavigationAware, IDisposable
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDiscoveredPresetLibraries _libraries;
        private readonly Lazy<AllLibrariesViewModel> _allLibraries;
        private readonly IDriveModulePresetLibraryDiscoveryProvider _discovery;
        private bool _isDisposed;

        [ImportingConstructor]
        public BootStrapViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, IDiscoveredPresetLibraries libraries, Lazy<AllLibrariesViewModel> allLibraries, IDriveModulePresetLibraryDiscoveryProvider discovery)
        {
            _discovery = discovery;
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _libraries = libraries;
            _allLibraries = allLibraries;

            // Both events deliver on the UI thread and end in ShowLibraries; the library carried
            // by the event is not read, so either event leads to the same result.
            _eventAggregator.GetEvent<InitialLibraryCreatedEvent>().Subscribe(FirstLibraryAdded, ThreadOption.UIThread);
            _eventAggregator.GetEvent<MasterLibraryInstalledEvent>().Subscribe(FirstLibraryAdded, ThreadOption.UIThread);
        }

        internal void Start()
        {
            // Any other user type returns here: discovery is not started and no region is
            // navigated.
            if (CurrentUserSecuityPrincipal.UserType != AuthorisedUserType.Oem) return;
            // Opens the library files on disk once; a later start finds them registered.
            _discovery.Start();

            // Only a master library whose OemId equals the signed-in account id counts. For
            // example, two master libraries that both belong to other OEM accounts still lead to
            // NoLibrariesFound.
            if (_libraries.MasterLibraries.Any(i => i.OemId == CurrentUserSecuityPrincipal.AccountId))
                ShowLibraries();
            else
                _regionManager.RequestNavigate(RegionNames.All, new Uri(ViewNames.NoLibrariesFound, UriKind.Relative));
        }

        private void FirstLibraryAdded(IMasterDriveModulePresetLibraryProvider library)
        {
            ShowLibraries();
        }

        private void ShowLibraries()
        {
            // All five region navigations are requested before WorkSpaceReadyEvent is published,
            // and the library refresh runs last.
            _regionManager.RequestNavigate(RegionNames.RepoLevelsTop, new Uri(ViewNames.RepoToolbar, UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.RepoLevelsBottom, new Uri(ViewNames.RepoFolderLevels, UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.PresetModules, new Uri(ViewNames.PresetModules, UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.PresetRight2, new Uri(ViewNames.XOverGraphing, UriKind.Relative));
            _regionManager.RequestNavigate(RegionNames.RepositoryDeviceMemoryApply, new Uri(ViewNames.RepositoryDeviceMemoryApply, UriKind.Relative));
            _eventAggregator.GetEvent<WorkSpaceReadyEvent>().Publish();
            // The Lazy creates AllLibrariesViewModel only when libraries are first shown; its
            // refresh command is executed with a null parameter.
            _allLibraries.Value.RefreshViewCommand.Execute(null);
        }

        /// <summary>
        /// Start runs on every navigation here, so the master-library check is repeated each time
        /// the view is shown.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext) => Start();

        /// <summary>
        /// Returning true lets the region reuse this shared instance for every navigation instead
        /// of asking for another.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        public void Dispose()
        {
            if (_isDisposed) return;
            _eventAggregator.GetEvent<InitialLibraryCreatedEvent>().Unsubscribe(FirstLibraryAdded);
            _eventAggregator.GetEvent<MasterLibraryInstalledEvent>().Unsubscribe(FirstLibraryAdded);
            _isDisposed = true;
        }
    }
}
