/*
 * Presents one slot of a device preset memory as a WPF view model that acts as both a drag source
 * and a drop target. A preset dropped from the repository is staged in _lastDroppedRepoPreset,
 * shown at once through PresetName, and passed to IDeviceMemoryEditOperations. CommitDrop later
 * writes it into the folder, and ClearUncommittedDrop discards it. Dragging one slot onto another
 * carries the slot view model itself and becomes a MovePreset call. SetForRemoval also stages only
 * a display change until ClearUncommittedDrop. Internally the slot index is zero-based, while
 * SlotNumber is one-based.
 */
using CountlyAnalytics;
using GongSolutions.Wpf.DragDrop;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.ModuleConfig;
using Daltetia.OemModulePreset.Features.Module.Providers;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [DebuggerDisplay("{PresetName} Slot:{SlotNumber} Locked:{LockedFlag} [typeof(RepositoryPresetName)]")]
    internal sealed class RepositoryPresetNameViewModel : BindableBase, IDropTarget, IDragSource
    {
        private string _borderColor = "Gray";
        private bool _isChecked;
        private int _index;
        /// <summary>
        /// Holds a staged repository preset; while set, its name overrides the device name.
        /// </summary>
        private PresetInfoViewModel _lastDroppedRepoPreset = null;
        private readonly IDeviceMemoryEditOperations _deviceMemoryEditOperations;
        private readonly DelegateCommand _clearSlotCommand;
        private readonly PasteRepositoryCommand _pasteRepositoryCommand;
        private readonly Folder _folder;
        private readonly DriveModulePresetInfo _driveModulePresetInfo;
        /// <summary>
        /// When true, PresetName yields an empty string and so displays "(Empty)".
        /// </summary>
        private bool _setForRemoval = false;

        private const int MEMORY_SLOT_ROWS = 10;

        public ICommand ClearSlotCommand { get { return _clearSlotCommand; } }
        public bool IsEmpty { get => string.IsNullOrWhiteSpace(_driveModulePresetInfo?.Name); }
        /// <summary>
        /// Sets are ignored while the slot displays "(Empty)", which includes a slot staged for
        /// removal.
        /// </summary>
        public bool IsChecked { get { return _isChecked; } set { if (PresetName != "(Empty)") SetProperty(ref _isChecked, value); } }
        public string PresetName
        {
            // The name is chosen in this order: the removal flag, then the staged drop, then the
            // device info. NUL characters are stripped only for the emptiness test, so a name of
            // "\0\0" shows "(Empty)", but a non-empty name is returned unstripped.
            get { return string.IsNullOrWhiteSpace((_setForRemoval ? string.Empty : _lastDroppedRepoPreset?.Name ?? _driveModulePresetInfo?.Name)?.Replace("\0", string.Empty)) ? "(Empty)" : (_setForRemoval ? string.Empty : _lastDroppedRepoPreset?.Name ?? _driveModulePresetInfo?.Name); }
            // Forces exactly 12 characters: "Bass" gains 8 trailing spaces and longer names are
            // cut. A null value throws.
            set { value = value.PadRight(12).Substring(0, 12); if (_driveModulePresetInfo != null) _driveModulePresetInfo.Name = value; RaisePropertyChanged(); }
        }
        public bool LockedFlag
        {
            get { return _driveModulePresetInfo.IsLocked; }
            set { _driveModulePresetInfo.IsLocked = value; RaisePropertyChanged(); }
        }
        public bool HasUncommittedDrop { get => _lastDroppedRepoPreset != null; }
        public string BorderColor { get { return _borderColor; } set { _borderColor = value; RaisePropertyChanged(); } }
        /// <summary>
        /// The setter stores value - 1, so SlotNumber 11 gives _index 10, and DisplaySlotNumber is
        /// renotified.
        /// </summary>
        public int SlotNumber { get { return _index + 1; } set { SetProperty(ref _index, value - 1); RaisePropertyChanged(nameof(DisplaySlotNumber)); } }
        public int DisplaySlotNumber
        {
            get
            {
                // Transposes the index across rows of 10: (index mod 10) * 5 + floor(index / 10).
                // For example, index 1 gives 5, index 10 gives 1, and index 23 gives 3 * 5 + 2 =
                // 17.
                var lastEightCorrection = (_index % MEMORY_SLOT_ROWS) * 5;

                var rowNumber = Math.Floor((double)_index / 10);
                var correctedSlotNumber = lastEightCorrection + rowNumber;

                return (int)correctedSlotNumber;
            }
        }

        /// <summary>
        /// driveModulePresetInfo must be non-null, because its SlotNumber seeds the zero-based
        /// _index.
        /// </summary>
        internal RepositoryPresetNameViewModel(Folder folder, DriveModulePresetInfo driveModulePresetInfo, IDeviceMemoryEditOperations deviceMemoryEditOperations, PasteRepositoryCommand pasteRepositoryCommand)
        {
            _driveModulePresetInfo = driveModulePresetInfo;
            _index = driveModulePresetInfo.SlotNumber - 1;
            _folder = folder;
            _deviceMemoryEditOperations = deviceMemoryEditOperations;
            _pasteRepositoryCommand = pasteRepositoryCommand;

            // Locked or empty slots are left alone. ClearSlot receives the zero-based index.
            _clearSlotCommand = new DelegateCommand(() =>
            {
                if (LockedFlag) return;
                if (PresetName == "(Empty)") return;
                deviceMemoryEditOperations.ClearSlot(_index);
            });
        }

        private void Folder_PresetAdded(object sender, PresetAddedEventArgs e)
        {
            // Assigning through PresetName pads the name to 12 characters.
            if (e.PresetInfo.SlotNumber == SlotNumber) PresetName = e.PresetInfo.Name;
        }
        private void Folder_PresetRemoved(object sender, PresetRemovedEventArgs e)
        {
            // The empty string is padded to 12 spaces, which PresetName then displays as
            // "(Empty)".
            if (e.PresetInfo.SlotNumber == SlotNumber) PresetName = string.Empty;
        }

        /// <summary>
        /// Logs the exception and returns true to report it as handled.
        /// </summary>
        public bool TryCatchOccurredException(Exception exception)
        {
            CrashLogger.LogException(exception);
            return true;
        }

        #region DragDrop

        public void DragOver(IDropInfo dropInfo)
        {
            // Locked slots accept no drop of any kind.
            if (LockedFlag) { dropInfo.Effects = DragDropEffects.None; return; }

            if ((dropInfo.Data as PresetDragDropDataObject) is var sample && sample != null)
            {
                // Repository data is offered as a copy only when ChannelCount is at most 4;
                // otherwise Effects is left as it was.
                if (sample.ChannelCount <= 4) dropInfo.Effects = DragDropEffects.Copy;
            }
            else if ((dropInfo.Data as RepositoryPresetNameViewModel) is var target && target != null)
            {
                dropInfo.Effects = DragDropEffects.Move;
            }
        }
        public void Drop(IDropInfo dropInfo)
        {
            if (LockedFlag) return;

            // The drop is staged before UpdateFromRepository, and PresetName is renotified so the
            // new name appears even though the folder is untouched until CommitDrop.
            if (TryDropInfoAsPresetInfoViewModel(dropInfo, out PresetInfoViewModel droppedPreset))
            {
                _lastDroppedRepoPreset = droppedPreset;

                RaisePropertyChanged(nameof(HasUncommittedDrop));
                RaisePropertyChanged(nameof(PresetName));

                _deviceMemoryEditOperations.UpdateFromRepository(_index, droppedPreset);
            }
            else if ((dropInfo.Data as RepositoryPresetNameViewModel) is var target && target != null)
            {
                // Receives one-based slot numbers (source, then destination), unlike ClearSlot and
                // UpdateFromRepository, which take the zero-based index.
                _deviceMemoryEditOperations.MovePreset(target.SlotNumber, SlotNumber);
            }
        }
        public void StartDrag(IDragInfo dragInfo)
        {
            // The payload is this view model, which the target's Drop recognises as a slot-to-slot
            // move.
            dragInfo.Data = this;
        }
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            // Only unlocked slot items may be dragged.
            if (dragInfo.SourceItem is RepositoryPresetNameViewModel && !_driveModulePresetInfo.IsLocked)
            {
                dragInfo.Effects = DragDropEffects.Move;
                return true;
            }
            else return false;
        }
        public void Dropped(IDropInfo dropInfo) { }
        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo) { dragInfo.Effects = DragDropEffects.None; }
        public void DragCancelled() { }

        #endregion DragDrop

        private static bool TryDropInfoAsPresetInfoViewModel(IDropInfo dropInfo, out PresetInfoViewModel presetInfoViewModel)
        {
            // Succeeds only when the data is a PresetDragDropDataObject whose SourceItem is a
            // PresetInfoViewModel; a null dropInfo yields false.
            if ((dropInfo?.Data as PresetDragDropDataObject)?.SourceItem is PresetInfoViewModel converted)
            {
                presetInfoViewModel = converted;
                return true;
            }
            else
            {
                presetInfoViewModel = null;
                return false;
            }
        }

        internal void CommitDrop(PresetInfoViewModel droppedPreset)
        {
            // A null preset skips the write, but the staged state is still cleared below.
            if (droppedPreset != null)
            {
                var source = droppedPreset.Subject;
                var sourceLibrary = ((IDriveModulePresetLibraryAmendable)source.Root.Provider);
                var folderLibraryProvider = ((IMasterDriveModulePresetLibraryProvider)_folder.Root.Provider);

                // If the preset comes from this folder's own library, it is copied under a new id
                // and placed without committing. Otherwise it is pasted from the source library's
                // file path.
                if (sourceLibrary == folderLibraryProvider)
                {
                    var id = sourceLibrary.CopyPreset(source.Id);
                    _folder.ReplacePresetNoCommit(droppedPreset.Name, source.OutputCount, id, SlotNumber, source.CreatedOn);
                }
                else
                {
                    // Target must be set before PastePreset so the paste lands in this folder.
                    _pasteRepositoryCommand.Target = _folder;
                    PresetCopySource copySource = new PresetCopySource() { Location = source.Root.Provider.FilePath, Id = source.Id, Name = droppedPreset.Name };
                    _pasteRepositoryCommand.PastePreset(copySource, SlotNumber);
                }
            }

            // Clearing also resets the removal flag.
            ClearUncommittedDrop();
        }

        internal void ClearUncommittedDrop()
        {
            _lastDroppedRepoPreset = null;
            _setForRemoval = false;
            RaisePropertyChanged(nameof(HasUncommittedDrop));
            RaisePropertyChanged(nameof(PresetName));
        }

        internal void CommitSlotChange()
        {
            // The slot number is written back to the device info only when it differs.
            if (_driveModulePresetInfo != null && _driveModulePresetInfo.SlotNumber != SlotNumber) _driveModulePresetInfo.SlotNumber = SlotNumber;
        }

        internal void SetForRemoval()
        {
            // Only the displayed name changes; underlying data is untouched.
            _setForRemoval = true;
            RaisePropertyChanged(nameof(PresetName));
        }

        public void DragEnter(IDropInfo dropInfo) { }

        public void DragLeave(IDropInfo dropInfo) { }
    }
}
