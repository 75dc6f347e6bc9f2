/*
 * presents a device folder's 50 memory slots as sortable preset rows, and lets the user pin that
 * folder, queue slot edits, and then save or cancel them. Prism events and the device selection
 * state decide visibility and which folder is shown. Show calls UpdateDisplay, which fills the
 * rows directly when every slot holds a preset; otherwise a background task first inserts default
 * presets into the empty slots, and the rows are then filled on the GUI thread. MovePreset,
 * UpdateFromRepository and ClearSlot change rows or record actions in _presetCommitActions, keyed
 * by zero-based slot index. Save runs those actions against the folder's presets and commits the
 * folder; Cancel discards them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using CountlyAnalytics;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.OemModulePreset.Features.Module.Properties;
using Daltetia.OemModulePreset.Features.Module.Providers;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export(typeof(RepositoryDeviceMemoryViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RepositoryDeviceMemoryViewModel : BindableBase, IDeviceMemoryEditOperations, IDisposable
    {
        private readonly IEventAggregator _eva;
        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        private readonly INewDriveModuleLibraryPresetFactory _factory;
        private readonly PasteRepositoryCommand _pasteRepositoryCommand;

        private readonly object _presetNamesLock = new object();
        /// <summary>
        /// folders whose empty slots a background task is filling at the moment; it keeps a second
        /// fill of the same folder from starting while one runs.
        /// </summary>
        private readonly HashSet<Folder> _fillsInProgress = new HashSet<Folder>();
        private bool _isDisposed;
        private ObservableCollection<RepositoryPresetNameViewModel> _presetNames = new ObservableCollection<RepositoryPresetNameViewModel>();
        /// <summary>
        /// pending edits keyed by zero-based slot (SlotNumber - 1), run only by SaveClickedCommand;
        /// MovePreset replaces the whole dictionary so that each action follows its preset to the
        /// new slot.
        /// </summary>
        private Dictionary<int, Action<DriveModulePresetInfo>> _presetCommitActions = new Dictionary<int, Action<DriveModulePresetInfo>>();
        private bool _isVisible;
        private Folder _folder;
        private bool _isPinned;
        private bool _areDevicesSelected;

        public bool IsVisible { get => _isVisible; set => SetProperty(ref _isVisible, value); }
        public bool AreDevicesSelected
        {
            get => _areDevicesSelected;
            set => SetProperty(ref _areDevicesSelected, value);
        }
        public bool IsPinned
        {
            get => _isPinned;
            set
            {
                // IsNotPinned is derived from _isPinned, so its change is raised here by hand.
                SetProperty(ref _isPinned, value);
                RaisePropertyChanged(nameof(IsNotPinned));
            }
        }
        public string Name => _folder?.Name ?? string.Empty;
        public bool IsNotPinned => !_isPinned;
        public ICommand LoadToDeviceCommand { get; }

        public ICommand EditClickedCommand { get; }

        public ICommand SaveClickedCommand { get; }

        public ICommand CancelClickedCommand { get; }

        public ICollectionView PresetNames { get; private set; }

        [ImportingConstructor]
        internal RepositoryDeviceMemoryViewModel(IEventAggregator eventAggregator, IDeviceModuleSelectionState deviceModuleSelectionState, PasteRepositoryCommand pasteRepositoryCommand, INewDriveModuleLibraryPresetFactory factory)
        {
            _factory = factory;
            _pasteRepositoryCommand = pasteRepositoryCommand;
            _eva = eventAggregator;
            _deviceModuleSelectionState = deviceModuleSelectionState;
            _eva.GetEvent<FolderSelectedEvent>().Subscribe(Show, ThreadOption.UIThread);

            // any other library, preset or removal event hides the view unless it is pinned, which
            // keeps it open for editing.
            _eva.GetEvent<LibrarySelectedEvent>().Subscribe(_ => IsVisible = IsPinned, ThreadOption.UIThread);
            _eva.GetEvent<PresetSelectedEvent>().Subscribe(_ => IsVisible = IsPinned, ThreadOption.UIThread);
            _eva.GetEvent<AllLibrariesRemovedEvent>().Subscribe(() => IsVisible = IsPinned, ThreadOption.UIThread);
            // lets WPF read the collection while other threads change it, as long as they hold
            // _presetNamesLock as well.
            BindingOperations.EnableCollectionSynchronization(_presetNames, _presetNamesLock);
            UpdatePresetSort();

            _deviceModuleSelectionState.SelectionChanged += SelectionChanged;

            LoadToDeviceCommand = new DelegateCommand(() => { _eva.GetEvent<ShowRepositoryToDeviceMemoryEvent>().Publish(_folder); });

            var deviceMemPinned = _eva.GetEvent<RepositoryDeviceMemoryPinnedEvent>();

            // pinning makes Show ignore later folder selections, so the edited folder stays on
            // screen until save or cancel.
            EditClickedCommand = new DelegateCommand(() => {
                IsPinned = true;
                deviceMemPinned.Publish(this);
            });

            SaveClickedCommand = new DelegateCommand(() =>
            {
                // rows whose slot change could not be committed are reported as warnings, and the
                // save still goes on.
                var droppedMoves = PresetNamesCopy().Where(p => !p.CommitSlotChange()).ToList();
                if (droppedMoves.Any())
                {
                    ReportDroppedMoves(droppedMoves);
                }

                // actions are found by the preset's current slot, so a preset in slot 5 runs the
                // action stored under key 4.
                var subItems = _folder.SubItems.OfType<DriveModulePresetInfo>().ToList();
                foreach (var subItem in subItems)
                {
                    if (_presetCommitActions.TryGetValue(subItem.SlotNumber - 1, out var commitAction))
                    {
                        commitAction(subItem);
                    }
                }

                // cleared before the folder commit so that a later save does not replay these
                // actions.
                _presetCommitActions.Clear();

                _folder.Commit();
                IsPinned = false;
                deviceMemPinned.Publish(null);
                // because IsPinned is already false, republishing the folder lets Show rebuild the
                // rows from the committed state.
                _eva.GetEvent<FolderSelectedEvent>().Publish(_folder);
            });

            CancelClickedCommand = new DelegateCommand(() =>
            {
                // undoes only the row-level changes and the queued actions; the folder itself is
                // not committed.
                foreach (var presetName in PresetNamesCopy())
                {
                    presetName.ClearUncommittedDrop();
                }

                _presetCommitActions.Clear();

                IsPinned = false;
                deviceMemPinned.Publish(null);
                _eva.GetEvent<FolderSelectedEvent>().Publish(_folder);
            });
        }

        // iterating while another thread is adding an element breaks the collection
        private List<RepositoryPresetNameViewModel> PresetNamesCopy()
        {
            lock (_presetNamesLock)
            {
                return _presetNames.ToList();
            }
        }

        // a locked preset kept its stored slot while the rest of the repository was saved
        private void ReportDroppedMoves(IReadOnlyList<RepositoryPresetNameViewModel> droppedMoves)
        {
            var details = $"Locked presets kept their slot when saving device memory for '{Name}': " + string.Join(", ", droppedMoves.Select(p => $"{p.PresetName.Trim()} stays on slot {p.StoredSlotNumber}, not {p.SlotNumber}"));
            _eva.GetEvent<InsertWarningEvent>().Publish(new LogInformation { Title = "Device memory save", Details = details });
            AppLogger.Log("LockedPresetMoveDropped", details);
        }

        ~RepositoryDeviceMemoryViewModel()
        {
            _deviceModuleSelectionState.SelectionChanged -= SelectionChanged;
        }

        private void SelectionChanged(object sender, IDeviceModuleSelectionState e)
        {
            // shown when pinned, or when devices are selected and the current folder is a device
            // folder.
            IsVisible = IsPinned || (e.CurrentSelectionMode == SelectionMode.Device && _folder is not null && _folder.IsDeviceFolder);
            AreDevicesSelected = e.CurrentSelectionMode == SelectionMode.Device;
        }

        private void Show(Folder folder)
        {
            // when pinned, the incoming folder is ignored and the pinned one stays displayed; when
            // not pinned, a non-device folder clears _folder and hides the view.
            var show = folder.IsDeviceFolder || IsPinned;

            if (!IsPinned)
            {
                if (show)
                {
                    UpdateDisplay(folder);
                }
                else
                {
                    _folder = null;
                }
            }

            IsVisible = show;
        }

        // shifts the presets in between slots and moves the sourceSlot preset to the destinationSlot
        public void MovePreset(int sourceSlot, int destinationSlot)
        {
            // a drop onto its own slot changes nothing and keeps the pending actions as they are.
            if (sourceSlot == destinationSlot)
            {
                return;
            }

            // moving up (for example source 5 to destination 2) gives +1, so slots 2 to 4 shift
            // down the list to 3 to 5; moving down gives -1.
            var slotChange = sourceSlot > destinationSlot ? 1 : -1;
            var minSlot = System.Math.Min(sourceSlot, destinationSlot);
            var maxSlot = System.Math.Max(sourceSlot, destinationSlot);

            var updatedCommitActions = new Dictionary<int, Action<DriveModulePresetInfo>>();

            // the source moves first (the shifted items sit in between, so there is no vacate step);
            // locked presets keep their stored slot, so the dragged preset is pushed around them
            // instead. walked in the direction of the shift: the nearest slot to receive the dragged
            // preset is always an unlocked one, as it is blocked between that source and every locked
            // item it is dropped against
            RepositoryPresetNameViewModel pushedThrough = null;
            // OrderBy fixes the walk order when enumeration starts, so renumbering items in the
            // loop does not reorder it. Example: source 5, destination 2, slot 3 locked: slot 2
            // goes to 3, the locked item pushes it on to 4, slot 4 goes to 5, and the source goes
            // to 2.
            foreach (var item in PresetNamesCopy().OrderBy(d => d.SlotNumber * slotChange))
            {
                var currentSlot = item.SlotNumber;
                var newSlot = currentSlot;

                if (currentSlot == sourceSlot)
                {
                    // a locked source keeps its slot.
                    if (!item.LockedFlag)
                    {
                        item.SlotNumber = destinationSlot;
                        newSlot = item.SlotNumber;
                    }
                }
                else if (currentSlot >= minSlot && currentSlot <= maxSlot)
                {
                    if (item.LockedFlag)
                    {
                        if (pushedThrough is not null)
                        {
                            // the pushed preset's action was stored under its slot before this
                            // push, so it is moved to the new key.
                            var pushedFrom = pushedThrough.SlotNumber - 1;
                            pushedThrough.SlotNumber += slotChange;
                            if (updatedCommitActions.TryGetValue(pushedFrom, out var pushedAction))
                            {
                                updatedCommitActions.Remove(pushedFrom);
                                updatedCommitActions[pushedThrough.SlotNumber - 1] = pushedAction;
                            }
                        }
                    }
                    else
                    {
                        item.SlotNumber += slotChange;
                        newSlot = item.SlotNumber;
                        pushedThrough = item;
                    }
                }

                // newSlot stays currentSlot for a locked item or a slot outside the moved range,
                // and its action is carried under that same slot
                if (newSlot >= 0 && _presetCommitActions.TryGetValue(currentSlot - 1, out var commitAction))
                {
                    updatedCommitActions[newSlot - 1] = commitAction;
                }
            }

            // actions of presets outside the moved range are copied under their unchanged slots.
            _presetCommitActions = updatedCommitActions;

            UpdatePresetSort();
        }

        private void UpdatePresetSort()
        {
            // re-adding a sort description makes the view sort again, so renumbered slots appear
            // in their new order.
            PresetNames = CollectionViewSource.GetDefaultView(_presetNames);
            PresetNames.SortDescriptions.Add(new SortDescription(nameof(RepositoryPresetNameViewModel.DisplaySlotNumber), ListSortDirection.Ascending));
        }

        private void UpdateDisplay(Folder folder)
        {
            lock (_presetNamesLock)
            {
                // the rows are cleared at once, so the previous folder's presets never show while
                // the new ones load.
                _presetNames.Clear();
            }

            // the Name subscription is moved only when the folder changes, so refreshing the same
            // folder does not add a second handler.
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

            var subItems = folder.SubItems.OfType<DriveModulePresetInfo>().ToList();

            // device memory is handled as slots 1 to 50; a folder with presets in slots 1 to 48
            // gives missing slots 49 and 50.
            var allSlotIndexes = Enumerable.Range(1, 50).ToList();

            var missingSlotIndexes = allSlotIndexes.Except(subItems.Select(d => d.SlotNumber)).ToList();

            if (!missingSlotIndexes.Any())
            {
                PopulatePresetNames(folder, subItems);
                return;
            }

            // only one fill of a folder's empty slots runs at a time
            lock (_fillsInProgress)
            {
                // if a fill for this folder is already running, this call returns with the rows
                // empty; that fill populates them when it ends, if the folder is still selected.
                if (!_fillsInProgress.Add(folder))
                {
                    return;
                }
            }

            // captured so the task keeps working on this call's folder even if _folder changes
            // meanwhile.
            var batchRoot = folder.Root;
            var targetFolder = folder;

            Task.Run(() =>
            {
                List<DriveModulePresetInfo> subItemsSnapshot = null;
                List<DriveModulePresetInfo> stableSnapshot = null;

                // the inserts run inside the root's batch, and EndBatch sits in finally so a
                // failed fill still closes the batch.
                batchRoot?.BeginBatch();
                try
                {
                    // the slots are checked again inside the task, since presets may have been
                    // added after the check on the calling thread.
                    subItemsSnapshot = targetFolder.SubItems.OfType<DriveModulePresetInfo>().ToList();

                    var firstSubItem = subItemsSnapshot.FirstOrDefault();

                    var missingSlotIndexesSnapshot = Enumerable.Range(1, 50)
                                                                                           .Except(subItemsSnapshot.Select(d => d.SlotNumber)).ToList();

                    if (missingSlotIndexesSnapshot.Any())
                    {
                        // new presets copy the output count of the first existing preset, or use 2
                        // when the folder is empty.
                        var outputCount = firstSubItem == null ? 2 : firstSubItem.OutputCount;

                        var masterProvider = targetFolder.Root.Provider as IMasterDriveModulePresetLibraryProvider;
                        // authorisation comes from the stored record of the first preset, or from
                        // a new record holding the provider's OEM account id.
                        var authorisation = firstSubItem != null
                            ? masterProvider.FetchById(firstSubItem._id).Authorisation
                            : new AuthorisationInfo() { AccountId = masterProvider.OemId };
                        foreach (var index in missingSlotIndexesSnapshot)
                        {
                            var newPreset = _factory.Create(Resources.DspDefaultName, outputCount, authorisation);
                            // each default preset gets an empty name, is stored through the
                            // provider, and then joins the folder at the missing slot with the id
                            // the provider returned.
                            newPreset.Name = string.Empty;
                            if (string.IsNullOrWhiteSpace(newPreset.Authorisation.AccountId) && authorisation != null)
                            {
                                newPreset.Authorisation.AccountId = authorisation.AccountId;
                            }
                            var preset = ((IDriveModulePresetLibraryAmendable)targetFolder.Root.Provider).Insert(newPreset);
                            targetFolder.AddPreset(newPreset.Name, outputCount, preset.Id, index);
                        }
                    }

                    // capture the final set now, while still holding the batch: the grid is filled from
                    // this snapshot, so a post-EndBatch collection change cannot race the marshal below
                    stableSnapshot = targetFolder.SubItems.OfType<DriveModulePresetInfo>().ToList();
                }
                catch (Exception ex)
                {
                    // failures are published as exception events and not rethrown, so the cleanup
                    // and the display step below still run.
                    _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo { Exception = ex, Details = "OEM RepositoryDeviceMemoryViewModel background worker filling empty device-memory slots", Title = ex.Message });
                }
                finally
                {
                    batchRoot?.EndBatch();

                    lock (_fillsInProgress)
                    {
                        _fillsInProgress.Remove(targetFolder);
                    }
                }

                // with no final snapshot after a failure, the rows fall back to the pre-fill
                // snapshot, or to an empty list if even that was not taken.
                var display = stableSnapshot ?? subItemsSnapshot ?? new List<DriveModulePresetInfo>();
                SafeGuiInvoker.TryInvoke(() =>
                {
                    // stale when another folder is selected since
                    if (!ReferenceEquals(_folder, targetFolder))
                    {
                        return;
                    }

                    PopulatePresetNames(targetFolder, display);
                }, true);
            });
        }

        private void PopulatePresetNames(Folder folder, IReadOnlyList<DriveModulePresetInfo> presets)
        {
            // the list is rebuilt under the same lock that WPF synchronization uses, and each row
            // gets this view model and the paste command.
            lock (_presetNamesLock)
            {
                _presetNames.Clear();
                foreach (var item in presets)
                {
                    _presetNames.Add(new RepositoryPresetNameViewModel(folder, item, this, _pasteRepositoryCommand));
                }
            }
        }

        public void UpdateFromRepository(int slotIndex, PresetInfoViewModel presetInfoViewModel)
        {
            // a later call for the same slot replaces the earlier action; at save time the row is
            // looked up by the preset's slot number.
            _presetCommitActions[slotIndex] = (_) =>
            {
                var presetName = PresetNamesCopy().FirstOrDefault(pn => pn.SlotNumber == _.SlotNumber);
                presetName?.CommitDrop(presetInfoViewModel);
            };
        }

        public void ClearSlot(int slotIndex)
        {
            // slotIndex is zero-based, so the row is found at slotIndex + 1 and is marked at once,
            // while the removal from the folder waits for save.
            var presetName = PresetNamesCopy().FirstOrDefault(d => d.SlotNumber == slotIndex + 1);
            presetName?.SetForRemoval();

            _presetCommitActions[slotIndex] = (d) => { _folder.RemoveNoCommit(d.Name, d.SlotNumber); };
        }

        private void Folder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // only the folder's Name change is forwarded; other folder properties are not shown
            // here.
            switch (e.PropertyName)
            {
                case nameof(Folder.Name):
                    RaisePropertyChanged(nameof(Name));
                    break;
            }
        }

        /// <summary>
        /// compares by reference, so an equal but separate folder instance does not match.
        /// </summary>
        internal bool SubjectEquals(Folder subject) => ReferenceEquals(subject, _folder);

        private void Dispose(bool disposing)
        {
            // _isDisposed makes a repeated Dispose do nothing.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _eva.GetEvent<FolderSelectedEvent>().Unsubscribe(Show);
                    _deviceModuleSelectionState.SelectionChanged -= SelectionChanged;
                    // unhook from the folder the pin keeps alive, so the tree and its nodes are freed
                    if (_folder is not null)
                    {
                        _folder.PropertyChanged -= Folder_PropertyChanged;
                    }
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // after Dispose the finalizer's unsubscribe is not needed, so it is suppressed.
            GC.SuppressFinalize(this);
        }
    }
}
