/*
 * Keeps an ordered stack of levels that starts with the all-libraries level and then holds one
 * level per opened folder of the selected library. Prism events for library, folder and preset
 * selection and for folder and library deletion, plus device module selection changes, grow or
 * trim that stack and move the current item of its collection view. Folder levels come from a MEF
 * export factory and are cached per library provider, so returning to a library restores its
 * levels instead of building new ones. A selection change republishes a preset or folder event,
 * which this class handles in turn, and Dispose detaches every handler attached in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.Events;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    ///     ViewModel to manage user drive module preset libraries and folders.
    /// </summary>
    [Export(typeof(RepositoryViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RepositoryViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// The all-libraries level is always the first element, because the clearing calls below
        /// remove only the levels after it.
        /// </summary>
        private readonly LevelObservableCollection _currentLevels;
        private readonly ExportFactory<FolderLevelViewModel> _folderLevelFac;
        /// <summary>
        /// Holds the export contexts of created folder levels, keyed by library provider.
        /// </summary>
        private readonly LevelsCacheProvider _cachedLevels;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        /// <summary>
        /// Null until the first library selection, and compared by reference to detect a real
        /// library change.
        /// </summary>
        private LibraryViewModel _currentLibrary;

        /// <summary>
        ///     Convenience property to get a collection of all folder levels.
        /// </summary>
        public ICollectionView Levels { get; }

        [ImportingConstructor]
        public RepositoryViewModel(IEventAggregator eventAggregator, AllLibrariesViewModel allLibraries, IDeviceModuleSelectionState deviceModuleSelectionState, ExportFactory<FolderLevelViewModel> folderLevelFac)
        {
            _folderLevelFac = folderLevelFac;
            _currentLevels = new LevelObservableCollection
            {
                allLibraries
            };

            // The default view is shared with bindings on the same collection, so MoveCurrentTo
            // calls below change the level they show as current.
            Levels = CollectionViewSource.GetDefaultView(_currentLevels);

            _eventAggregator = eventAggregator;
            _deviceModuleSelectionState = deviceModuleSelectionState;
            _cachedLevels = new LevelsCacheProvider();

            _eventAggregator.GetEvent<LibrarySelectedEvent>().Subscribe(LibraryChanged);
            _eventAggregator.GetEvent<FolderDeletedEvent>().Subscribe(Deleted);
            _eventAggregator.GetEvent<LibraryDeletedEvent>().Subscribe(Deleted);
            // These two handlers run synchronously on the publishing thread, so republishing from
            // ExplorerSelectionChanged updates the levels before Publish returns.
            _eventAggregator.GetEvent<FolderSelectedEvent>().Subscribe(FolderChanged, ThreadOption.PublisherThread);
            _eventAggregator.GetEvent<PresetSelectedEvent>().Subscribe(PresetChanged, ThreadOption.PublisherThread);
            _deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;
        }

        private void ExplorerSelectionChanged(object sender, IDeviceModuleSelectionState e)
        {
            // The last folder level is the deepest open folder. With only the all-libraries level
            // open, nothing is republished.
            var currentLevel = _currentLevels.OfType<FolderLevelViewModel>().LastOrDefault();
            if (currentLevel == null)
            {
                return;
            }

            var library = (IUserDriveModulePresetLibraryProvider)currentLevel.Subject.Root.Provider;
            var folderPreset = currentLevel.SelectedPreset;

            // && binds tighter than ||, so the channel check applies only to DriveModule mode,
            // where every selected module's output count must equal the preset's ChannelCount. An
            // empty module selection passes All().
            if (folderPreset != null
                && (e.CurrentSelectionMode == SelectionMode.Device
                    || e.CurrentSelectionMode == SelectionMode.DriveModule && e.SelectedModules.All(d => d.Outputs.Count() == folderPreset.ChannelCount)))
            {
                // Example: in DriveModule mode with two modules of 2 outputs each and a preset
                // ChannelCount of 2, the preset is republished. If one module has 4 outputs, the
                // code takes the folder branch instead.
                _eventAggregator.GetEvent<PresetSelectedEvent>().Publish(folderPreset);
            }
            else
            {
                var folder = currentLevel.Subject;
                var localSelectedFolder = currentLevel.ItemsOfTypeCopy<FolderViewModel>().FirstOrDefault(f => f.IsDeviceFolder && f.IsSelected);
                // In DriveModule mode a selected device folder is ignored and the level's own
                // folder is announced.
                if (localSelectedFolder != null && e.CurrentSelectionMode != SelectionMode.DriveModule)
                {
                    folder = localSelectedFolder.Subject;
                }

                // This re-enters FolderChanged in this class, which trims or extends the levels
                // for that folder.
                _eventAggregator.GetEvent<FolderSelectedEvent>().Publish(folder);
            }
        }

        private void Deleted(Folder folder)
        {
            // A deleted folder that is not open as a level needs no change.
            var deletedLevelViewModel = _currentLevels.FirstOrDefault(level => level.Subject == folder);
            if (deletedLevelViewModel == null)
            {
                return;
            }

            var library = (IUserDriveModulePresetLibraryProvider)folder.Root.Provider;

            // The callback receives the levels to drop. It removes them from the cache for this
            // library and from the visible collection.
            _currentLevels.RemoveLevel(deletedLevelViewModel, removeItems =>
            {
                _cachedLevels.Remove(removeItems, library);
                removeItems.ForEach(i => _currentLevels.Remove(i));
            });
        }

        private void Deleted(LibraryViewModel library)
        {
            // Only the current library's levels are open, so only its deletion clears them.
            // Clearing this means a later selection of this library is not skipped as unchanged.
            if (_currentLibrary == library)
            {
                _currentLibrary = null;
                // The empty callback leaves the cache untouched here, because the next line drops
                // the whole provider entry.
                _currentLevels.RemoveLevelsAfter<AllLibrariesViewModel>(clearedLevels =>
                {
                });
            }

            // Prevents a later selection of the deleted library from restoring its stale levels.
            _cachedLevels.Remove(library.PresetProvider);

            library?.Dispose();
        }

        /// <summary>
        ///     Get the currently selected library.
        /// </summary>
        public LibraryViewModel Library
        {
            get => _currentLibrary;
            private set => SetProperty(ref _currentLibrary, value);
        }

        private void LibraryChanged(LibraryViewModel library)
        {
            if (_currentLibrary == library)
            {
                return;
            }

            if (_currentLibrary != null)
            {
                // The empty callback keeps the previous library's levels in the cache, so
                // selecting it again restores them at the cached lookup below.
                _currentLevels.RemoveLevelsAfter<AllLibrariesViewModel>(clearedLevels =>
                {
                });
            }

            if (_cachedLevels.TryGet(library.PresetProvider, out var levels))
            {
                // Cached levels are re-added in the order the cache returns them, which brings
                // back the depth the user had opened.
                levels.ForEach(_currentLevels.Add);
                Library = library;
                return;
            }

            // On the first visit to a library, only one level is created, for its root folder.
            var exportContext = CreateAndInitExport(library.PresetProvider, library.Subject);
            _cachedLevels.Add(library.PresetProvider, exportContext);
            _currentLevels.Add(exportContext.Value);
            Library = library;
        }

        private ExportLifetimeContext<FolderLevelViewModel> CreateAndInitExport(IUserDriveModulePresetLibraryProvider provider, Folder folder)
        {
            var export = _folderLevelFac.CreateExport();

            // The count is taken before the new level is added and includes the all-libraries
            // level. Example: with MaxFolderLevel 3 and two levels present, 2 <= 3 gives true;
            // with four levels present, it gives false.
            export.Value.IsMaxDepth = _currentLevels.Count() <= ((IDriveModulePresetLibraryAmendable)provider).Constraints.MaxFolderLevel;
            export.Value.Init(folder);
            return export;
        }

        private void FolderChanged(Folder selectedFolder)
        {
            // Choosing the root folder becomes a library selection. LibraryChanged ignores it when
            // that library is already current.
            if (selectedFolder == selectedFolder.Root)
            {
                _eventAggregator.GetEvent<LibrarySelectedEvent>().Publish(Library);
                return;
            }

            // A folder that is already open only becomes the current level, and nothing is
            // rebuilt.
            var currentLevelVmCandidat = _currentLevels.FirstOrDefault(i => i.Subject == selectedFolder);
            if (currentLevelVmCandidat != null)
            {
                Levels.MoveCurrentTo(currentLevelVmCandidat);
                return;
            }

            var library = (IUserDriveModulePresetLibraryProvider)selectedFolder.Root.Provider;
            // Levels deeper than the parent belong to another branch, so they are removed and
            // their cache entries are dropped.
            var lastCommon = _currentLevels.FirstOrDefault(i => i.Subject == selectedFolder.Parent);

            if (lastCommon != null)
            {
                _currentLevels.RemoveLevelsAfter(lastCommon, removeItems =>
                {
                    _cachedLevels.Remove(removeItems, library);
                    removeItems.ForEach(i => _currentLevels.Remove(i));
                });
            }

            // Device folders get no level of their own, so the stack stays trimmed to their
            // parent.
            if (!selectedFolder.IsDeviceFolder)
            {
                var exportContext = CreateAndInitExport(library, selectedFolder);
                _cachedLevels.Add(library, exportContext);
                _currentLevels.Add(exportContext.Value);
                Levels.MoveCurrentTo(exportContext.Value);
            }
        }

        private void PresetChanged(PresetInfoViewModel selectedPreset)
        {
            var library = (IUserDriveModulePresetLibraryProvider)selectedPreset.Subject.Root.Provider;
            var parentFolder = selectedPreset.Subject.Parent;

            // Levels deeper than the preset's folder are trimmed, and that folder's level becomes
            // current.
            var lastCommon = _currentLevels.FirstOrDefault(i => i.Subject == parentFolder);

            if (lastCommon != null)
            {
                _currentLevels.RemoveLevelsAfter(lastCommon, removeItems =>
                {
                    _cachedLevels.Remove(removeItems, library);
                    removeItems.ForEach(i => _currentLevels.Remove(i));
                });
            }

            Levels.MoveCurrentTo(lastCommon);
        }

        /// <summary>
        /// Makes repeated Dispose calls do nothing.
        /// </summary>
        private bool _isDisposed;

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Each handler is removed through the same method it was subscribed with, so
                    // this view model stops reacting to events after disposal.
                    _eventAggregator.GetEvent<LibrarySelectedEvent>().Unsubscribe(LibraryChanged);
                    _eventAggregator.GetEvent<FolderDeletedEvent>().Unsubscribe(Deleted);
                    _eventAggregator.GetEvent<LibraryDeletedEvent>().Unsubscribe(Deleted);
                    _eventAggregator.GetEvent<FolderSelectedEvent>().Unsubscribe(FolderChanged);
                    _eventAggregator.GetEvent<PresetSelectedEvent>().Unsubscribe(PresetChanged);
                    _deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
