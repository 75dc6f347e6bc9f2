/*
 * Models one numbered device memory slot as a drag-and-drop source and target for a preset list.
 * Dropping a repository preset only records it as a pending drop: the slot shows its name and
 * hands it to the device memory edit operations, and the preset is copied into the folder later
 * when CommitDrop runs. Dropping another slot asks the edit operations to move that preset here.
 * The zero-based _index links the slot to edit calls and to a grid position. Locked slots refuse
 * drags, drops and clearing. SetForRemoval, ClearUncommittedDrop and CommitSlotChange are the
 * other steps callers use to stage or apply changes.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.ModuleConfig;
using Daltetia.OemModulePreset.Features.Module.Providers;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [DebuggerDisplay("{PresetName} Slot:{SlotNumber} Locked:{LockedFlag} [typeof(RepositoryPresetName)]")]
    internal sealed class RepositoryPresetNameViewModel : BindableBase, IDropTarget, IDragSource
    {
        #region fields

        private string _borderColor = "Gray";

        private bool _isChecked;
        private int _index;
        private readonly IDeviceMemoryEditOperations _deviceMemoryEditOperations;
        private readonly DelegateCommand _clearSlotCommand;
        private readonly PasteRepositoryCommand _pasteRepositoryCommand;
        private readonly Folder _folder;
        private readonly DriveModulePresetInfo _driveModulePresetInfo;

        /// <summary>
        /// Preset dropped onto this slot but not yet committed; while set, its name takes
        /// precedence over the stored name in PresetName.
        /// </summary>
        PresetInfoViewModel _lastDroppedRepoPreset = null;
        /// <summary>
        /// When set, PresetName reports "(Empty)" whatever is stored or dropped, until
        /// ClearUncommittedDrop resets it.
        /// </summary>
        bool _setForRemoval = false;

        #endregion

        /// <summary>
        /// The slot grid has 10 rows; DisplaySlotNumber uses this to turn a column-wise index into
        /// a row-wise position.
        /// </summary>
        private const int MEMORY_SLOT_ROWS = 10;

        #region constructor

        /// <summary>
        /// driveModulePresetInfo must be non-null here, because its SlotNumber is read directly;
        /// slot 1 gives _index 0.
        /// </summary>
        internal RepositoryPresetNameViewModel(Folder folder, DriveModulePresetInfo driveModulePresetInfo, IDeviceMemoryEditOperations deviceMemoryEditOperations, PasteRepositoryCommand pasteRepositoryCommand)
        {
            _driveModulePresetInfo = driveModulePresetInfo;
            _index = driveModulePresetInfo.SlotNumber - 1;
            _folder = folder;
            _deviceMemoryEditOperations = deviceMemoryEditOperations;
            _pasteRepositoryCommand = pasteRepositoryCommand;

            // Locked slots and slots already showing "(Empty)" are skipped; ClearSlot receives the
            // zero-based index. The "(Empty)" check goes through PresetName, so a pending drop or
            // removal also affects it.
            _clearSlotCommand = new DelegateCommand(() =>
            {
                if (LockedFlag) return;
                if (PresetName != "(Empty)")
                {
                    deviceMemoryEditOperations.ClearSlot(_index);
                }
            });
        }
        #endregion

        #region commands
        public ICommand ClearSlotCommand => _clearSlotCommand;
        #endregion
        
        #region properties
        /// <summary>
        /// Looks only at the stored name, unlike PresetName, which also considers a pending drop, a
        /// pending removal and names made only of NUL characters.
        /// </summary>
        public bool IsEmpty => string.IsNullOrWhiteSpace(_driveModulePresetInfo?.Name);
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Slots showing "(Empty)" ignore attempts to change the check state.
                if (!(this.PresetName == "(Empty)"))
                    SetProperty(ref _isChecked, value);
            }
        }

        public string PresetName
        {
            get
            {
                // The conditional operator binds more loosely than ??, so the removal flag wins,
                // then the dropped preset's name, then the stored name.
                var value = _setForRemoval ? string.Empty : _lastDroppedRepoPreset?.Name ?? _driveModulePresetInfo?.Name;
                // NUL characters are removed only for the emptiness test; a non-empty name is
                // returned unchanged.
                return string.IsNullOrWhiteSpace(value?.Replace("\0", string.Empty)) ? "(Empty)" : value;
            }
            set
            {
                // Names are fixed at 12 characters: "Bass" becomes "Bass" followed by 8 spaces,
                // and "LongPresetName" becomes "LongPresetNa".
                value = value.PadRight(12).Substring(0, 12);
                if (_driveModulePresetInfo != null)
                    _driveModulePresetInfo.Name = value;
                RaisePropertyChanged(nameof(PresetName));
            }
        }

        public bool LockedFlag
        {
            get => _driveModulePresetInfo.IsLocked;
            set
            {
                _driveModulePresetInfo.IsLocked = value;
                RaisePropertyChanged(nameof(LockedFlag));
            }
        }

        /// <summary>
        /// True between a repository drop and the next CommitDrop or ClearUncommittedDrop.
        /// </summary>
        public bool HasUncommittedDrop => _lastDroppedRepoPreset != null;

        public string BorderColor
        {
            get => _borderColor;
            set
            {
                _borderColor = value;
                RaisePropertyChanged(nameof(BorderColor));
            }
        }

        public int SlotNumber
        {
            get
            {
                return _index + 1;
            }
            set
            {
                // SetProperty raises SlotNumber; DisplaySlotNumber derives from the same index, so
                // it is raised here as well.
                SetProperty(ref _index, value - 1);
                RaisePropertyChanged(nameof(DisplaySlotNumber));
            }
        }

        public int DisplaySlotNumber
        {
            get
            {
                // Example: _index 12 gives row 2*5 = 10 and col 1, so 11; _index 1 gives 5 and
                // _index 10 gives 1. For indices below 50 each maps to a distinct value in 0..49.
                var row = _index % MEMORY_SLOT_ROWS * 5;
                var col = (int)System.Math.Floor(_index / (decimal)MEMORY_SLOT_ROWS);
                return row + col;
            }
        }

        #endregion

        #region eventhandler
        private void Folder_PresetAdded(object sender, PresetAddedEventArgs e)
        {
            //Handle PresetName update of the member with same slot number
            if (e.PresetInfo.SlotNumber == SlotNumber)
            {
                PresetName = e.PresetInfo.Name;
            }
        }
        private void Folder_PresetRemoved(object sender, PresetRemovedEventArgs e)
        {
            if (e.PresetInfo.SlotNumber == SlotNumber)
            {
                PresetName = string.Empty;
            }
        }

        /// <summary>
        /// Sends the exception to the crash logger and always returns true.
        /// </summary>
        public bool TryCatchOccurredException(Exception exception)
        {
            CountlyAnalytics.CrashLogger.LogException(exception);
            return true;
        }
        #endregion

        #region DnD
        public void DragOver(IDropInfo dropInfo)
        {
            // Locked slots reject every drop during hover, whatever the payload.
            if (LockedFlag)
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }
            if (dropInfo.Data is PresetDragDropDataObject dndDataObject)
            {
                // Repository presets with more than 4 channels leave Effects as they were, so no
                // Copy effect is offered for them.
                if( dndDataObject.ChannelCount <= 4)
                    dropInfo.Effects = DragDropEffects.Copy;
            }
            else if (dropInfo.Data is RepositoryPresetNameViewModel pnvm)
            {
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (LockedFlag) return;
            // A repository preset is staged instead of written: the name updates right away and
            // the edit operations get the slot index, while the folder copy waits for CommitDrop.
            if (TryDropInfoAsPresetInfoViewModel(dropInfo, out var presetInfoVm))
            {
                _lastDroppedRepoPreset = presetInfoVm;
                RaisePropertyChanged(nameof(HasUncommittedDrop));
                RaisePropertyChanged(nameof(PresetName));
                _deviceMemoryEditOperations.UpdateFromRepository(_index, presetInfoVm);
            }
            else
            {
                RepositoryPresetNameViewModel presetNameVm = dropInfo.Data as RepositoryPresetNameViewModel;
                if (presetNameVm != null)
                {
                    // Slot-to-slot moves pass one-based slot numbers, unlike ClearSlot and
                    // UpdateFromRepository, which take the zero-based index.
                    _deviceMemoryEditOperations.MovePreset(presetNameVm.SlotNumber, this.SlotNumber);
                }
            }
        }

        public void StartDrag(IDragInfo dragInfo)
        {
            dragInfo.Data = this;
        }

        public bool CanStartDrag(IDragInfo dragInfo)
        {
            // The drag item must be a slot, and this slot's stored preset must not be locked.
            if (dragInfo.SourceItem is RepositoryPresetNameViewModel && !_driveModulePresetInfo.IsLocked)
            {
                dragInfo.Effects = DragDropEffects.Move;
                return true;
            }
            return false;
        }

        public void Dropped(IDropInfo dropInfo)
        {
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
            dragInfo.Effects = DragDropEffects.None;
        }

        public void DragCancelled()
        {
        }


        private static bool TryDropInfoAsPresetInfoViewModel(IDropInfo dropInfo, out PresetInfoViewModel presetInfoViewModel)
        {
            // Accepts a null dropInfo and reports false in that case.
            if (dropInfo?.Data is PresetDragDropDataObject dndDataObject
                    && dndDataObject.SourceItem is PresetInfoViewModel bvm)
            {
                presetInfoViewModel = bvm;
                return true;
            }
            presetInfoViewModel = null;
            return false;
        }
        #endregion
        
        /// <summary>
        /// Both providers are cast directly, so they must implement the amendable and master
        /// library interfaces. If the preset comes from the same provider instance, it is
        /// duplicated there and placed in this slot without committing, keeping its output count
        /// and creation date. Otherwise the paste command copies it from the source file into this
        /// slot. The pending state is cleared in every case, including a null argument.
        /// </summary>
        internal void CommitDrop(PresetInfoViewModel droppedPreset)
        {
            if (droppedPreset != null)
            {
                var driveModulePresetInfo = droppedPreset.Subject;
                var source = (IDriveModulePresetLibraryAmendable)driveModulePresetInfo.Root.Provider;
                var target = (IMasterDriveModulePresetLibraryProvider)_folder.Root.Provider;

                if (source == target)
                {
                    var newId = source.CopyPreset(driveModulePresetInfo.Id);
                    _folder.ReplacePresetNoCommit(droppedPreset.Name, driveModulePresetInfo.OutputCount, newId, SlotNumber, driveModulePresetInfo.CreatedOn);
                }
                else
                {
                    _pasteRepositoryCommand.Target = _folder;
                    var copySource = new PresetCopySource
                    {
                        Location = driveModulePresetInfo.Root.Provider.FilePath,
                        Id = driveModulePresetInfo.Id,
                        Name = droppedPreset.Name
                    };
                    _pasteRepositoryCommand.PastePreset(copySource, this.SlotNumber);
                }
            }
            ClearUncommittedDrop();
        }

        internal void ClearUncommittedDrop()
        {
            _lastDroppedRepoPreset = null;
            _setForRemoval = false;
            RaisePropertyChanged(nameof(HasUncommittedDrop));
            RaisePropertyChanged(nameof(PresetName));
        }

        /// <summary>
        /// Returns 0 when the slot has no preset info.
        /// </summary>
        internal int StoredSlotNumber => _driveModulePresetInfo?.SlotNumber ?? 0;

        /// <summary>
        /// Returns true when there is no info or no change. Returns false only when the stored
        /// number differs and the preset is locked, and in that case nothing is written.
        /// </summary>
        internal bool CommitSlotChange()
        {
            if (_driveModulePresetInfo == null || _driveModulePresetInfo.SlotNumber == SlotNumber) return true;
            if (_driveModulePresetInfo.IsLocked) return false;
            _driveModulePresetInfo.SlotNumber = SlotNumber;
            return true;
        }

        internal void SetForRemoval()
        {
            _setForRemoval = true;
            RaisePropertyChanged(nameof(PresetName));
        }

        public void DragEnter(IDropInfo dropInfo) {/*handled by dragOver*/ }

        public void DragLeave(IDropInfo dropInfo)
        {
            /*handled by dragOver*/
        }
    }
}
