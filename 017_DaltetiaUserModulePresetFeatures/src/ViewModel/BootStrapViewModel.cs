using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Daltetia.ModuleConfig;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.Views;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Starts the user preset workspace. Without a user library the workspace shows the
    /// no-libraries screen; otherwise the library views are placed in their regions and the
    /// workspace is reported ready. The first library created or installed from the no-libraries
    /// screen switches to the library views.
    /// </summary>
    [Export(typeof(BootStrapViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BootStrapViewModel : BindableBase, IDisposable
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDiscoveredPresetLibraries _libraries;
        private readonly Lazy<AllLibrariesViewModel> _allLibraries;
        private readonly IDriveModulePresetLibraryDiscoveryProvider _discovery;

        [ImportingConstructor]
        internal BootStrapViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, IDiscoveredPresetLibraries libraries, Lazy<AllLibrariesViewModel> allLibraries, IDriveModulePresetLibraryDiscoveryProvider discovery)
        {
            _discovery = discovery;
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _libraries = libraries;
            _allLibraries = allLibraries;
            StartCommand = new DelegateCommand(Start);
            _eventAggregator.GetEvent<ShowLibrariesViewsEvent>().Subscribe(ShowLibrariesViews, ThreadOption.UIThread);
        }

        /// <summary>
        /// Run when the bootstrap view is shown.
        /// </summary>
        public ICommand StartCommand { get; }

        private void Start()
        {
            // Opens the library files on disk once; a later start finds them registered.
            _discovery.Start();
            if (_libraries.UserLibraries.Any())
            {
                NavigateLibraryViews();
            }
            else
            {
                Navigate(RegionNames.All, ViewNames.NoLibrariesFound);
            }
        }

        private void ShowLibrariesViews()
        {
            // The library views live inside the bootstrap view, which starts them when it is shown.
            Navigate(RegionNames.All, ViewNames.BootStrap);
        }

        private void NavigateLibraryViews()
        {
            Navigate(RegionNames.RepoLevelsTop, ViewNames.RepoToolbar);
            Navigate(RegionNames.RepoLevelsBottom, ViewNames.RepoFolderLevels);
            Navigate(RegionNames.PresetTop, ViewNames.PresetToolbar);
            Navigate(RegionNames.PresetRight1, ViewNames.XOverGraphing);
            Navigate(RegionNames.RepositoryDeviceMemory, ViewNames.RepositoryDeviceMemory);
            Navigate(RegionNames.PresetModules, ViewNames.PresetModules);
            Navigate(RegionNames.PresetLeft, ViewNames.ModulesPresets);
            Navigate(RegionNames.SelectedItemProperties1, ViewNames.LibraryProperties);
            Navigate(RegionNames.RepositoryDeviceMemoryApply, ViewNames.RepositoryDeviceMemoryApply);
            Navigate(RegionNames.RepositoryModulePresetsApply, ViewNames.RepositoryModulePresetApply);
            // Loads the libraries into the first level; later libraries arrive through events.
            _allLibraries.Value.RefreshViewCommand.Execute(null);
            _eventAggregator.GetEvent<WorkSpaceReadyEvent>().Publish();
        }

        private void Navigate(string region, string view)
        {
            _regionManager.RequestNavigate(region, new Uri(view, UriKind.Relative));
        }

        public void Dispose()
        {
            _eventAggregator.GetEvent<ShowLibrariesViewsEvent>().Unsubscribe(ShowLibrariesViews);
        }
    }
}
