/*
 * Drives the device-memory pane, which lists preset slots 1 to 50 of the selected device folder
 * and lets the user rearrange, clear or fill those slots before saving. Folder, library and preset
 * selection events, together with the device selection mode, decide whether the pane is shown;
 * pinning keeps it open and freezes the shown folder while editing. Edits change only the row view
 * models at once; the matching folder changes wait in _presetCommitActions, keyed by zero-based
 * slot, until Save applies them and commits the folder, while Cancel reverts the rows and drops
 * them. Missing slots are filled with empty presets on a background worker, which then rebuilds
 * the row list on the GUI thread. The row list is shared between threads under _presetNamesLock,
 * the same lock WPF uses to read it.
 */
using CountlyAnalytics;
using GongSolutions.Wpf.DragDrop;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.Providers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Shared creation policy means MEF hands out one instance of this view model per container, so
    /// every importer sees the same pane state.
    /// </summary>
    [Export(typeof(RepositoryDeviceMemoryViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RepositoryDeviceMemoryViewModel : BindableBase, IDeviceMemoryEditOperations, IDisposable
    {
        /// <summary>
        /// Set by Show, SelectionChanged and the library, preset and all-libraries-removed
        /// subscriptions.
        /// </summary>
        private bool _isVisible;

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        /// <summary>
        /// The device folder whose slots are shown, or null after a non-device folder is selected
        /// while unpinned; UpdateDisplay moves the Name-change subscription along with it.
        /// </summary>
        private Folder _folder;

        private bool _isPinned;

        private bool _areDevicesSelected;

        /// <summary>
        /// Passed to EnableCollectionSynchronization, so WPF takes this lock when it reads
        /// _presetNames and every write here takes it too.
        /// </summary>
        private readonly object _presetNamesLock = new();

        // Device-memory folders whose empty-slot fill is currently running on the background
        // worker. One worker per folder at a time keeps concurrent passes from creating a
        // second preset for the same slot.
        private readonly HashSet<Folder> _fillsInProgress = [];

        /// <summary>
        /// True only while the selection mode is Device; SelectionChanged keeps it current.
        /// </summary>
        public bool AreDevicesSelected
        {
            get => _areDevicesSelected;
            set => SetProperty(ref _areDevicesSelected, value);
        }

        // When true, the pane is pinned open regardless of folder selection.
        public bool IsPinned
        {
            get => _isPinned;
            set
            {
                SetProperty(ref _isPinned, value);
                // IsNotPinned is computed and has no setter of its own, so it must be raised by
                // hand whenever IsPinned is set.
                RaisePropertyChanged(nameof(IsNotPinned));
            }
        }

        /// <summary>
        /// Empty while no folder is shown.
        /// </summary>
        public string Name => _folder?.Name ?? string.Empty;

        // Inverse of IsPinned for bindings.
        public bool IsNotPinned => !_isPinned;

         public ICommand LoadToDeviceCommand { get; }
        
        public ICommand EditClickedCommand { get; }
        
        public ICommand SaveClickedCommand { get; }
        
        public ICommand CancelClickedCommand { get; }

        public ICollectionView PresetNames { get; private set; }

        /// <summary>
        /// One row per preset of the shown folder; it is cleared and refilled only under
        /// _presetNamesLock.
        /// </summary>
        private ObservableCollection<RepositoryPresetNameViewModel> _presetNames = [];

        // Snapshots the shared collection under the same lock the GUI binding uses. Returns a fresh
        // list that is safe to iterate.
        private List<RepositoryPresetNameViewModel> PresetNamesCopy()
        {
            lock (_presetNamesLock)
            {
                // The spread copies the items, so callers can enumerate while another thread
                // clears or refills the original.
                return [.. _presetNames];
            }
        }

        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;

        private readonly IEventAggregator _eva;

        private readonly INewDriveModuleLibraryPresetFactory _factory;

        private readonly PasteRepositoryCommand _pasteRepositoryCommand;

        // Pending commit actions keyed by zero-based slot index, run when Save is pressed.
        private Dictionary<int, Action<DriveModulePresetInfo>> _presetCommitActions = [];

        /// <summary>
        /// Moves a device memory preset from the source slot to the destination slot.
        /// Presets in between shift by one slot; locked presets keep their slot.
        /// </summary>
        public void MovePreset(int sourceSlot, int destinationSlot)
        {
            if (sourceSlot == destinationSlot) return;

            // Rows between the two slots shift one place toward the source. Example: source 5,
            // destination 2 gives slotChange +1 and range 2..5, so rows 2, 3 and 4 become 3, 4 and
            // 5, and row 5 becomes 2.
            int slotChange = sourceSlot > destinationSlot ? 1 : -1;
            int rangeFirst = System.Math.Min(sourceSlot, destinationSlot), rangeLast = System.Math.Max(sourceSlot, destinationSlot);

            Dictionary<int, Action<DriveModulePresetInfo>> newPresetCommitActions = [];
            RepositoryPresetNameViewModel movedPreset = null;

            // Multiplying by slotChange sorts rows from the destination end toward the source
            // (ascending for 5→2, descending for 2→5), so movedPreset is always the last unlocked
            // row shifted before a locked one is met.
            foreach (RepositoryPresetNameViewModel d in PresetNamesCopy().OrderBy(d => d.SlotNumber * slotChange))
            {
                int currentSlotNumber = d.SlotNumber;
                int actualNewPresetSlot = -1;
                
                if (currentSlotNumber == sourceSlot)
                {
                    // A locked source row stays put; its action is carried over under its current
                    // slot.
                    if (!d.LockedFlag)
                    {
                        d.SlotNumber = destinationSlot;
                        actualNewPresetSlot = d.SlotNumber;
                    }

                }
                else if (currentSlotNumber >= rangeFirst && currentSlotNumber <= rangeLast)
                {
                    if (d.LockedFlag)
                    {
                        // A locked row in the range must keep its slot, so the row shifted just
                        // before it hops one place further. Example: for 5→2 with slot 3 locked,
                        // old row 2 goes to 3 and then hops to 4, old row 4 goes to 5, and the
                        // source lands on 2.
                        if (movedPreset != null)
                        {
                            int hoppedFromSlot = movedPreset.SlotNumber;
                            movedPreset.SlotNumber += slotChange;
                            // The hopped row's action was already stored under its intermediate
                            // slot, so it is moved to the new key.
                            if (newPresetCommitActions.TryGetValue(hoppedFromSlot - 1, out Action<DriveModulePresetInfo> hoppedAction))
                            {
                                newPresetCommitActions.Remove(hoppedFromSlot - 1);
                                newPresetCommitActions[movedPreset.SlotNumber - 1] = hoppedAction;
                            }
                        }
                    }
                    else 
                    {
                        d.SlotNumber += slotChange;
                        actualNewPresetSlot = d.SlotNumber;
                        movedPreset = d;
                    }
                }
                // Actions are read from the old map under the pre-move slot and written to a fresh
                // map, so new keys never overwrite old ones still to be read; an action for a slot
                // with no row is not carried over.
                if (_presetCommitActions.TryGetValue(currentSlotNumber - 1, out Action<DriveModulePresetInfo> presetCommitAction)) 
                {
                    newPresetCommitActions[(actualNewPresetSlot >= 0 ? actualNewPresetSlot : currentSlotNumber) - 1] = presetCommitAction;
                }
            }
            _presetCommitActions = newPresetCommitActions;
            // Re-reads the sorted default view so rows are ordered by their new display slot.
            UpdatePresetSort();
        }

        /// <summary>
        /// Library selection, preset selection and removal of all libraries hide the pane unless it
        /// is pinned; folder selection goes through Show on the UI thread.
        /// </summary>
        [ImportingConstructor]
        internal RepositoryDeviceMemoryViewModel(IEventAggregator eventAggregator, IDeviceModuleSelectionState deviceModuleSelectionState, INewDriveModuleLibraryPresetFactory factory, PasteRepositoryCommand pasteRepositoryCommand)
        {
            _factory = factory;

            _pasteRepositoryCommand = pasteRepositoryCommand;

            _eva = eventAggregator;

            _deviceModuleSelectionState = deviceModuleSelectionState;

            _eva.GetEvent<FolderSelectedEvent>().Subscribe(Show, ThreadOption.UIThread);
            _eva.GetEvent<LibrarySelectedEvent>().Subscribe(_ => IsVisible = IsPinned, ThreadOption.UIThread);
            _eva.GetEvent<PresetSelectedEvent>().Subscribe(_ => IsVisible = IsPinned, ThreadOption.UIThread);
            _eva.GetEvent<AllLibrariesRemovedEvent>().Subscribe(() => IsVisible = IsPinned, ThreadOption.UIThread);
            // Once registered, WPF reads the collection under the same lock this class uses for
            // writes, so rows changed off the GUI thread can stay bound.
            BindingOperations.EnableCollectionSynchronization(_presetNames, _presetNamesLock);
            UpdatePresetSort();

            _deviceModuleSelectionState.SelectionChanged += SelectionChanged;
            // Hands the shown folder to subscribers of ShowRepositoryToDeviceMemoryEvent and
            // records the press in analytics.
            LoadToDeviceCommand = new DelegateCommand(() =>
            {
                _eva.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Publish(_folder);
                ButtonPress.LogButtonPress("LoadPresetsToMemory", $"Loaded {_folder.Name} presets to device memory");
            });
            var deviceMemPinned = _eva.GetEvent<RepositoryDeviceMemoryPinnedEvent>();
            // Pinning makes Show skip UpdateDisplay, so selecting another folder cannot replace
            // the rows being edited; publishing this instance marks it as the pane under edit, and
            // Save and Cancel end that by publishing null.
            EditClickedCommand = new DelegateCommand(() =>
            {
                IsPinned = true;
                deviceMemPinned.Publish(this);
            });
            SaveClickedCommand = new DelegateCommand(() =>
            {
                // Moves that locking rejected are reported before saving.
                var droppedMoves = PresetNamesCopy().Where(p => !p.CommitSlotChange()).ToList();
                if (droppedMoves.Any())
                {
                    ReportDroppedMoves(droppedMoves);
                }

                var presetModules = _folder.SubItems.OfType<DriveModulePresetInfo>().ToList();
                foreach (DriveModulePresetInfo presetModule in presetModules)
                {
                    // Slot numbers start at 1 and keys at 0, so slot 1 looks up key 0.
                    if (_presetCommitActions.TryGetValue(presetModule.SlotNumber - 1, out Action<DriveModulePresetInfo> commitAction))
                    {
                        commitAction(presetModule);
                    }
                }
                // Clearing after applying keeps a later Save from running the same actions again;
                // the single Commit then persists any queued RemoveNoCommit calls together.
                _presetCommitActions.Clear();
                _folder.Commit();
                IsPinned = false;
                deviceMemPinned.Publish(null);

                // Republishing runs Show with IsPinned now false, so the rows are rebuilt from the
                // committed folder.
                _eva.GetEvent<FolderSelectedEvent>().Publish(_folder);
            });
            CancelClickedCommand = new DelegateCommand(() =>
            {
                // Revert every pending local move.
                foreach (RepositoryPresetNameViewModel p in PresetNamesCopy())
                {
                    p.ClearUncommittedDrop();
                }
                // Queued folder changes are dropped unapplied, and the republish below rebuilds
                // the rows from the unchanged folder.
                _presetCommitActions.Clear();
                IsPinned = false;
                deviceMemPinned.Publish(null);

                _eva.GetEvent<FolderSelectedEvent>().Publish(_folder);
            });
        }

        /// <summary>
        /// Reports the moves that locking rejected at save as a warning and to the analytics log.
        /// </summary>
        private void ReportDroppedMoves(IReadOnlyList<RepositoryPresetNameViewModel> droppedMoves)
        {
            // Each rejected row is listed with the slot it keeps and the slot it was dragged to.
            string details =
                $"Locked presets kept their slot when saving device memory for '{Name}': " +
                string.Join(", ", droppedMoves.Select(p =>
                    $"{p.PresetName.Trim()} stays on slot {p.StoredSlotNumber}, not {p.SlotNumber}"));

            _eva.GetEvent<InsertWarningEvent>().Publish(new LogInformation
            {
                Title = "Device memory save",
                Details = details,
            });
            AppLogger.Log("LockedPresetMoveDropped", details);
        }

        private void SelectionChanged(object sender, IDeviceModuleSelectionState e)
        {
            // Shown while pinned, or while the selection mode is Device and the shown folder is a
            // device folder.
            IsVisible = IsPinned || (e.CurrentSelectionMode == SelectionMode.Device && _folder != null && _folder.IsDeviceFolder);
            AreDevicesSelected = e.CurrentSelectionMode == SelectionMode.Device;
        }

        private void Show(Folder folder)
        {
            // While pinned the shown folder and its rows are left untouched and the pane stays
            // visible; otherwise a device folder is loaded and any other folder only clears the
            // folder reference.
            var newPropVisibility = folder.IsDeviceFolder || IsPinned;
            if (!IsPinned)
            {
                if (newPropVisibility)
                {
                    UpdateDisplay(folder);
                }
                else
                {
                    _folder = null;
                }
            }
            IsVisible = newPropVisibility;
        }

        private void UpdatePresetSort()
        {
            // GetDefaultView returns the view WPF shares for this collection, and the sort on
            // DisplaySlotNumber orders its rows.
            PresetNames = CollectionViewSource.GetDefaultView(_presetNames);
            PresetNames.SortDescriptions.Add(new SortDescription(nameof(RepositoryPresetNameViewModel.DisplaySlotNumber), ListSortDirection.Ascending));
        }

        // Clears and repopulates the displayed preset list for the given device-memory folder.
        private void UpdateDisplay(Folder folder)
        {
            lock (_presetNamesLock)
            {
                // Cleared first, so the pane stays empty while a background fill runs.
                _presetNames.Clear();
            }
            // The handler is moved only when the folder changes, so showing the same folder again
            // does not subscribe twice.
            if (folder != _folder)
            {
                if (_folder != null)
                {
                    _folder.PropertyChanged -= Folder_PropertyChanged;
                }
                _folder = folder;
                folder.PropertyChanged += Folder_PropertyChanged;
            }

            RaisePropertyChanged(nameof(Name));

            var presets = folder.SubItems.OfType<DriveModulePresetInfo>().ToList();

            // Counts numbers 1 to 50 that no preset occupies; Except ignores duplicate and
            // out-of-range slot numbers. Example: presets in slots 1 to 48 plus one in slot 60
            // leave 2 missing.
            int needsNEmptyItems = Enumerable.Range(1, 50).Except(
                    presets.Select(d => d.SlotNumber)).ToList().Count;
            if (needsNEmptyItems == 0)
            {
                PopulatePresetNames(folder, presets);
                return;
            }

            // Filling the missing slots runs on a background worker so the view is not blocked.
            lock (_fillsInProgress)
            {
                // A worker is already filling this folder; starting another would race it into
                // creating a second preset per slot.
                if (!_fillsInProgress.Add(folder))
                {
                    // The list stays empty here; the running worker fills it when it finishes, as
                    // long as this folder is still the one shown.
                    return;
                }
            }

            // Captured before the task starts, so the worker keeps using this folder even if
            // _folder changes meanwhile.
            var batchRoot = folder.Root;
            var targetFolder = folder;

            // fire-and-forget: the worker refreshes the display itself on the GUI thread when it
            // finishes.
            Task.Run(() =>
            {
                List<DriveModulePresetInfo> currentSubItems = null;
                var stableSnapshot = default(IReadOnlyList<DriveModulePresetInfo>);

                // Every empty-preset creation happens inside one batch on the root; EndBatch sits
                // in finally so the batch is closed even when a creation throws.
                batchRoot?.BeginBatch();
                try
                {
                    // Re-read inside the batch because the folder may have gained presets since
                    // the count taken on the GUI thread.
                    currentSubItems = targetFolder.SubItems.OfType<DriveModulePresetInfo>().ToList();
                    var firstModule = currentSubItems.FirstOrDefault();
                    var presentSlots = Enumerable.Range(1, 50).Except(
                        currentSubItems.Select(d => d.SlotNumber)).ToList();
                    // Empty presets take their output count and authorisation from an existing slot.
                    bool needsEmptySlots = presentSlots.Any();
                    if (needsEmptySlots)
                    {
                        // With no preset to copy from, two outputs and no authorisation are used.
                        int outputCount = firstModule?.OutputCount ?? 2;
                        AuthorisationInfo authorisation = firstModule is null
                            ? null
                            : ((IUserDriveModulePresetLibraryProvider)targetFolder.Root.Provider)
                                .FetchById(firstModule._id).Authorisation;

                        // presentSlots holds the slot numbers that have no preset yet.
                        foreach (int slotNumber in presentSlots)
                        {
                            EmptyPresetConfigurator.Create(_factory, outputCount,
                                authorisation, targetFolder, slotNumber);
                        }
                    }

                    // Taken after the creations; if anything threw, it stays null and the pre-fill
                    // list, or an empty list, is shown instead.
                    stableSnapshot = targetFolder.SubItems.OfType<DriveModulePresetInfo>().ToList();
                }
                catch (Exception ex)
                {
                    _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                    {
                        Exception = ex,
                        Details = "RepositoryDeviceMemoryViewModel background worker filling empty device-memory slots",
                        Title = ex.Message
                    });
                }
                finally
                {
                    batchRoot?.EndBatch();
                    lock (_fillsInProgress)
                    {
                        _fillsInProgress.Remove(targetFolder);
                    }
                }

                var populateSource = stableSnapshot ?? currentSubItems ?? [];
            
                // Rows are built on the GUI thread; logError asks for a failed invoke to be
                // logged.
                SafeGuiInvoker.TryInvoke(() =>
                {
                    // Another folder may have been opened while this was running.
                    if (_folder != targetFolder) return;
                    PopulatePresetNames(targetFolder, populateSource);
                }, logError: true);
            });
        }

        /// <summary>
        /// Builds the displayed preset list from the already-filled <paramref name="folder"/>.
        /// </summary>
        private void PopulatePresetNames(Folder folder, IReadOnlyList<DriveModulePresetInfo> presets)
        {
            lock (_presetNamesLock)
            {
                _presetNames.Clear();

                foreach (var preset in presets)
                {
                    _presetNames.Add(new RepositoryPresetNameViewModel(folder, preset, this, _pasteRepositoryCommand));
                }
            }
        }

        public void UpdateFromRepository(int slotIndex, PresetInfoViewModel presetInfoViewModel)
        {
            // Replaces any earlier action for this zero-based slot; at Save it commits the drop on
            // the row whose slot matches the preset being processed.
            _presetCommitActions[slotIndex] = (_) =>
            {
                PresetNamesCopy().FirstOrDefault(pn => pn.SlotNumber == _.SlotNumber)?.CommitDrop(presetInfoViewModel);
            };
        }

        // Marks the slot's row for removal and queues removing its preset on save.
        public void ClearSlot(int slotIndex)
        {
            // Adding 1 turns the zero-based index into the row's slot number.
            var dataContext = PresetNamesCopy().FirstOrDefault(d => d.SlotNumber == slotIndex + 1);
            if (dataContext != null) 
            {
                dataContext.SetForRemoval();
            }
            // The preset is only removed at Save, where the following folder Commit persists it.
            _presetCommitActions[slotIndex] = (d) => _folder.RemoveNoCommit(d.Name, d.SlotNumber);
        }

        #region EVENT HANDLERS
        private void Folder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a folder name change is forwarded, as a change of Name.
            switch (e.PropertyName)
            {
                case "Name":
                    RaisePropertyChanged(nameof(Name));
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region IDEVICEMEMORYEDITOPERATIONS

        /// <summary>
        /// Lets callers check whether a folder is the one this pane is showing.
        /// </summary>
        internal bool SubjectEquals(Folder subject) => subject == _folder;

        #endregion

        #region DISPOSE PATTERN

        private bool _isDisposed;

        /// <summary>
        /// Detaches the Show subscription, the selection handler and the folder handler; a second
        /// call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Release managed references.
                    _eva.GetEvent<FolderSelectedEvent>().Unsubscribe(Show);
                    _deviceModuleSelectionState.SelectionChanged -= SelectionChanged;
                    if (_folder != null) _folder.PropertyChanged -= Folder_PropertyChanged;
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
