using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.ModuleConfig;
using Daltetia.UserModulePreset.Features.Module.Providers;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// One device memory slot of a device folder. Drops of library presets, slot moves and
    /// clearing are only pending here: they are handed to the owning IDeviceMemoryEditOperations,
    /// which commits them when the edit is saved.
    /// </summary>
    [DebuggerDisplay("{PresetName} Slot:{SlotNumber} Locked:{LockedFlag}")]
    internal sealed class RepositoryPresetNameViewModel : BindableBase, IDropTarget, IDragSource
    {
        private const int MemorySlotRows = 10;
        private const string EmptySlotName = "(Empty)";

        private readonly Folder _folder;
        private readonly DriveModulePresetInfo _driveModulePresetInfo;
        private readonly IDeviceMemoryEditOperations _deviceMemoryEditOperations;
        private readonly PasteRepositoryCommand _pasteRepositoryCommand;
        private int _index;
        private PresetInfoViewModel _lastDroppedRepoPreset;
        private bool _setForRemoval;

        internal RepositoryPresetNameViewModel(Folder folder, DriveModulePresetInfo driveModulePresetInfo, IDeviceMemoryEditOperations deviceMemoryEditOperations, PasteRepositoryCommand pasteRepositoryCommand)
        {
            _folder = folder;
            _driveModulePresetInfo = driveModulePresetInfo;
            // Slots are one-based, the index the edit operations take is zero-based.
            _index = driveModulePresetInfo.SlotNumber - 1;
            _deviceMemoryEditOperations = deviceMemoryEditOperations;
            _pasteRepositoryCommand = pasteRepositoryCommand;
            ClearSlotCommand = new DelegateCommand(() =>
            {
                // Locked slots and empty slots are not cleared.
                if (LockedFlag) return;
                if (PresetName != EmptySlotName)
                    _deviceMemoryEditOperations.ClearSlot(_index);
            });
        }

        public ICommand ClearSlotCommand { get; }

        /// <summary>
        /// A pending removal wins over a pending drop, which wins over the stored name. A blank name
        /// (NULs count as blank) shows as "(Empty)".
        /// </summary>
        public string PresetName
        {
            get
            {
                var value = _setForRemoval ? string.Empty : _lastDroppedRepoPreset?.Name ?? _driveModulePresetInfo?.Name;
                return string.IsNullOrWhiteSpace(value?.Replace("\0", string.Empty)) ? EmptySlotName : value;
            }
        }

        public bool LockedFlag => _driveModulePresetInfo.IsLocked;

        public bool HasUncommittedDrop => _lastDroppedRepoPreset != null;

        public int SlotNumber
        {
            get => _index + 1;
            set
            {
                // The stored slot only changes in CommitSlotChange.
                SetProperty(ref _index, value - 1);
                RaisePropertyChanged(nameof(DisplaySlotNumber));
            }
        }

        /// <summary>
        /// Position in a grid of 10 rows by 5 columns filled column by column: index 23 (row 3,
        /// column 2) sorts as 17.
        /// </summary>
        public int DisplaySlotNumber => _index % MemorySlotRows * 5 + _index / MemorySlotRows;

        /// <summary>
        /// 0 means there is no stored preset info.
        /// </summary>
        internal int StoredSlotNumber => _driveModulePresetInfo?.SlotNumber ?? 0;

        /// <summary>
        /// Writes a pending slot move to the preset. A locked preset refuses the move and gives false.
        /// </summary>
        internal bool CommitSlotChange()
        {
            if (_driveModulePresetInfo == null || _driveModulePresetInfo.SlotNumber == SlotNumber) return true;
            if (_driveModulePresetInfo.IsLocked) return false;
            _driveModulePresetInfo.SlotNumber = SlotNumber;
            return true;
        }

        /// <summary>
        /// Writes a dropped library preset into this slot: a preset of the same library is copied
        /// inside it, a preset of another library is pasted from its file.
        /// </summary>
        internal void CommitDrop(PresetInfoViewModel droppedPreset)
        {
            if (droppedPreset != null)
            {
                var presetInfo = droppedPreset.Subject;
                if (presetInfo.Root.Provider == _folder.Root.Provider && presetInfo.Root.Provider is IDriveModulePresetLibraryAmendable library)
                {
                    var newId = library.CopyPreset(presetInfo.Id);
                    _folder.ReplacePresetNoCommit(droppedPreset.Name, presetInfo.OutputCount, newId, SlotNumber, presetInfo.CreatedOn);
                }
                else
                {
                    _pasteRepositoryCommand.Target = _folder;
                    _pasteRepositoryCommand.Paste(new PresetCopySource
                    {
                        Location = presetInfo.Root.Provider.FilePath,
                        Id = presetInfo.Id,
                        Name = droppedPreset.Name
                    }, SlotNumber);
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

        internal void SetForRemoval()
        {
            _setForRemoval = true;
            RaisePropertyChanged(nameof(PresetName));
        }

        #region drag and drop

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        public void DragOver(IDropInfo dropInfo)
        {
            // Locked slots accept nothing. Library presets of up to 4 channels are copied in, other
            // slots of this memory are moved.
            if (LockedFlag)
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }
            if (dropInfo.Data is PresetDragDropDataObject dataObject)
            {
                if (dataObject.ChannelCount <= 4)
                    dropInfo.Effects = DragDropEffects.Copy;
            }
            else if (dropInfo.Data is RepositoryPresetNameViewModel)
            {
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (LockedFlag) return;
            if (dropInfo.Data is PresetDragDropDataObject dataObject && dataObject.SourceItem is PresetInfoViewModel presetInfoVm)
            {
                _lastDroppedRepoPreset = presetInfoVm;
                RaisePropertyChanged(nameof(HasUncommittedDrop));
                RaisePropertyChanged(nameof(PresetName));
                _deviceMemoryEditOperations.UpdateFromRepository(_index, presetInfoVm);
            }
            else if (dropInfo.Data is RepositoryPresetNameViewModel presetNameVm)
            {
                // MovePreset takes one-based slot numbers.
                _deviceMemoryEditOperations.MovePreset(presetNameVm.SlotNumber, SlotNumber);
            }
        }

        public bool CanStartDrag(IDragInfo dragInfo)
        {
            if (_driveModulePresetInfo.IsLocked) return false;
            dragInfo.Effects = DragDropEffects.Move;
            return true;
        }

        public void StartDrag(IDragInfo dragInfo)
        {
            dragInfo.Data = this;
        }

        public void Dropped(IDropInfo dropInfo)
        {
        }

        public void DragCancelled()
        {
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        public bool TryCatchOccurredException(Exception exception)
        {
            CountlyAnalytics.CrashLogger.LogException(exception);
            return true;
        }

        #endregion
    }
}
