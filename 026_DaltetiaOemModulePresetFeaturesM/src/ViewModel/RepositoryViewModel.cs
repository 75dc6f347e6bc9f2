/*
 * Keeps the browser's columns in step with selection and delete events. Picking a library replaces
 * every folder column with its root. Picking a folder reuses, trims or appends columns, and
 * picking a preset trims back to its folder. Each folder column is created from an export factory,
 * and its export context is kept in a map so that removing the column also disposes the part. The
 * current item of Levels marks the active column.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.ModuleConfig;
using Daltetia.OemModulePreset.Features.Module.Events;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The columns of the master library browser: the all-libraries level first, then one folder
    /// level per open folder of the selected library, from its root down to the selected folder.
    /// </summary>
    [Export(typeof(RepositoryViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RepositoryViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Index 0 holds the AllLibrariesViewModel given to the constructor; every later entry is
        /// created by AddLevel.
        /// </summary>
        private readonly ObservableCollection<LevelItemViewModelBase> _currentLevels;
        /// <summary>
        /// Maps each folder level to the export context that created it; the all-libraries level
        /// has no entry.
        /// </summary>
        private readonly Dictionary<LevelItemViewModelBase, ExportLifetimeContext<FolderLevelViewModel>> _levelExports
            = new Dictionary<LevelItemViewModelBase, ExportLifetimeContext<FolderLevelViewModel>>();
        private readonly ExportFactory<FolderLevelViewModel> _folderLevelFac;
        private readonly IEventAggregator _eventAggregator;
        private LibraryViewModel _currentLibrary;
        private bool _isDisposed;

        [ImportingConstructor]
        public RepositoryViewModel(IEventAggregator eventAggregator, AllLibrariesViewModel allLibraries, ExportFactory<FolderLevelViewModel> folderLevelFac)
        {
            _folderLevelFac = folderLevelFac;
            _currentLevels = new ObservableCollection<LevelItemViewModelBase> { allLibraries };
            Levels = CollectionViewSource.GetDefaultView(_currentLevels);

            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<LibrarySelectedEvent>().Subscribe(LibraryChanged);
            _eventAggregator.GetEvent<FolderDeletedEvent>().Subscribe(Deleted);
            _eventAggregator.GetEvent<LibraryDeletedEvent>().Subscribe(Deleted);
            // Runs on the publishing thread, so the levels are in place before Publish returns.
            _eventAggregator.GetEvent<FolderSelectedEvent>().Subscribe(FolderChanged, ThreadOption.PublisherThread);
            _eventAggregator.GetEvent<PresetSelectedEvent>().Subscribe(PresetChanged, ThreadOption.PublisherThread);
        }

        public ICollectionView Levels { get; }

        public LibraryViewModel Library
        {
            get => _currentLibrary;
            private set => SetProperty(ref _currentLibrary, value);
        }

        private void LibraryChanged(LibraryViewModel library)
        {
            // Selecting the library that is already current keeps its open folder columns.
            if (_currentLibrary == library) return;

            // For example, [all, root A, sub1] becomes [all] and then [all, root B] when library B
            // is selected.
            RemoveLevelsAfter(0);
            AddLevel(library.Subject);
            Library = library;
        }

        private void FolderChanged(Folder selectedFolder)
        {
            // Selecting a root folder becomes a library selection, which LibraryChanged ignores
            // when that library is already current; with no library selected nothing happens.
            if (selectedFolder == selectedFolder.Root)
            {
                if (Library != null)
                    _eventAggregator.GetEvent<LibrarySelectedEvent>().Publish(Library);
                return;
            }

            // A folder that already has a column is only made current; no column is added or
            // removed.
            var open = _currentLevels.FirstOrDefault(i => i.Subject == selectedFolder);
            if (open != null)
            {
                Levels.MoveCurrentTo(open);
                return;
            }

            // Levels below the parent are dropped so the new folder becomes its child.
            var parent = _currentLevels.FirstOrDefault(i => i.Subject == selectedFolder.Parent);
            // When the parent has no column, nothing is trimmed and the folder is appended after
            // the last column.
            if (parent != null)
                RemoveLevelsAfter(_currentLevels.IndexOf(parent));

            // A device folder gets no column and the current column does not change, but the
            // parent's later columns have already been dropped.
            if (!selectedFolder.IsDeviceFolder)
                Levels.MoveCurrentTo(AddLevel(selectedFolder));
        }

        private void PresetChanged(PresetInfoViewModel selectedPreset)
        {
            // A preset whose folder has no open column is ignored.
            var parent = _currentLevels.FirstOrDefault(i => i.Subject == selectedPreset.Subject.Parent);
            if (parent == null) return;

            // For example, [all, root, F, G] with a preset in F selected becomes [all, root, F],
            // and F is made current.
            RemoveLevelsAfter(_currentLevels.IndexOf(parent));
            Levels.MoveCurrentTo(parent);
        }

        private void Deleted(Folder folder)
        {
            var level = _currentLevels.FirstOrDefault(i => i.Subject == folder);
            if (level == null) return;

            // Subtracting one removes the deleted folder's own column as well as every column
            // after it.
            RemoveLevelsAfter(_currentLevels.IndexOf(level) - 1);
        }

        private void Deleted(LibraryViewModel library)
        {
            // Deleting a library other than the current one leaves the columns alone.
            if (_currentLibrary != library) return;

            RemoveLevelsAfter(0);
            Library = null;
        }

        private FolderLevelViewModel AddLevel(Folder folder)
        {
            // Each call creates a new part, and its context goes into the map so that
            // RemoveLevelsAfter can dispose it.
            var export = _folderLevelFac.CreateExport();
            export.Value.Init(folder);
            _levelExports.Add(export.Value, export);
            _currentLevels.Add(export.Value);
            return export.Value;
        }

        /// <summary>
        /// Removes and releases every level after the one at index; the all-libraries level at 0
        /// always stays.
        /// </summary>
        private void RemoveLevelsAfter(int index)
        {
            // Max clamps a negative index to 0. For example, index 2 with five levels removes the
            // entries at 4 and then 3, leaving three.
            while (_currentLevels.Count > System.Math.Max(index, 0) + 1)
            {
                // Removing from the end keeps the indexes of the remaining levels unchanged while
                // the loop runs.
                var level = _currentLevels[_currentLevels.Count - 1];
                _currentLevels.Remove(level);
                if (_levelExports.TryGetValue(level, out var export))
                {
                    _levelExports.Remove(level);
                    export.Dispose();
                }
            }
        }

        public void Dispose()
        {
            if (_isDisposed) return;

            _eventAggregator.GetEvent<LibrarySelectedEvent>().Unsubscribe(LibraryChanged);
            _eventAggregator.GetEvent<FolderDeletedEvent>().Unsubscribe(Deleted);
            _eventAggregator.GetEvent<LibraryDeletedEvent>().Unsubscribe(Deleted);
            _eventAggregator.GetEvent<FolderSelectedEvent>().Unsubscribe(FolderChanged);
            _eventAggregator.GetEvent<PresetSelectedEvent>().Unsubscribe(PresetChanged);
            // Disposing also releases every folder-level part that is still open.
            RemoveLevelsAfter(0);
            _isDisposed = true;
        }
    }
}
