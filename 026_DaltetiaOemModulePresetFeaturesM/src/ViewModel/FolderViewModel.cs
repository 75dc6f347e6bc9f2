/*
 * Presents one preset-library folder in the UI and keeps its name in step with the wrapped Folder
 * in both directions. It works out whether the folder may be used from two shared states, the
 * explorer's selection mode and the pinned device memory. DisabledReason is computed in the
 * constructor and recomputed each time either state raises SelectionChanged. As a drag source, it
 * offers device folders holding only preset infos as a batch of lazily fetched presets. Dispose
 * detaches the three event handlers the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using CountlyAnalytics;
using GongSolutions.Wpf.DragDrop;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.OemModulePreset.Features.Module.Providers;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Wraps a <see cref="Daltetia.ModuleConfig.Folder"/> with UI state (name,
    /// selection) and drag support.
    /// </summary>
    [DebuggerDisplay("{Name} Selected:{IsSelected}")]
    internal sealed class FolderViewModel : BindableBase, IDisposable, IDragSource
    {
        private bool _isSelected;
        private string _name;
        private bool _isDisposed;
        private bool _isEditingName;
        /// <summary>
        /// Empty or whitespace means enabled; any other text is the reason shown to the user.
        /// </summary>
        private string _disabledReason;

        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        private readonly PinnedDeviceMemoryState _pinnedDeviceMemoryState;
        /// <summary>
        /// Captured by the fetch delegates that StartDrag hands out, so presets are loaded from it
        /// only when a drop target asks for them.
        /// </summary>
        private IMasterDriveModulePresetLibraryProvider _presetProvider;

        public Folder Subject { get; }

        public override string ToString()
        {
            var selected = IsSelected ? " Selected" : string.Empty;
            // Count() enumerates SubItems again on every call.
            return $"{Name} folder {Subject.SubItems.Count()} items {selected} [{typeof(FolderViewModel).Name}]";
        }

        public string Name
        {
            get => _name;
            set
            {
                // SetProperty returns true only when the value differs, so the model is written
                // only on a real change.
                if (SetProperty(ref _name, value))
                {
                    Subject.Name = value;
                }
            }
        }

        public bool IsEditingName
        {
            get => _isEditingName;
            set => SetProperty(ref _isEditingName, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsDeviceFolder => Subject.IsDeviceFolder;

        /// <summary>
        /// Every folder reports the same constant.
        /// </summary>
        public int SortNumber => 1;

        private void Subject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Subject.Name):
                    // Writes the backing field rather than Name, so the change is not written back
                    // into Subject.
                    _name = Subject.Name;
                    this.RaisePropertyChanged(nameof(Name));
                    break;
                case nameof(Subject.IsDeviceFolder):
                    SafeInvoker.TryInvoke(() => this.RaisePropertyChanged(nameof(IsDeviceFolder)), true);
                    break;
            }
        }

        public FolderViewModel(Folder subject, IMasterDriveModulePresetLibraryProvider _presetLibProvider,
            IDeviceModuleSelectionState deviceModuleSelectionState, PinnedDeviceMemoryState pinnedDeviceMemoryState)
        {
            Subject = subject;
            subject.PropertyChanged += Subject_PropertyChanged;
            // Seeds from the model's field directly; the PropertyChanged subscription above keeps
            // it current afterwards.
            _name = subject._name;
            _presetProvider = _presetLibProvider;

            _deviceModuleSelectionState = deviceModuleSelectionState;
            _pinnedDeviceMemoryState = pinnedDeviceMemoryState;

            _deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;
            _pinnedDeviceMemoryState.SelectionChanged += PinnedDeviceMemorySelectionChanged;

            // Computed once here so IsEnabled is correct before the first SelectionChanged
            // arrives.
            DisabledReason = GetEnabledState(IsDeviceFolder, _deviceModuleSelectionState, _pinnedDeviceMemoryState, Subject);
        }

        /// <summary>
        /// A folder is blocked by pinning only when something is pinned and it is not this folder;
        /// null or unpinned state never blocks.
        /// </summary>
        private static bool IsEnabledFromPinning(RepositoryDeviceMemoryViewModel pinState, Folder folder)
        {
            return pinState is null || !pinState.IsPinned || pinState.SubjectEquals(folder);
        }

        private void PinnedDeviceMemorySelectionChanged(object sender, RepositoryDeviceMemoryViewModel e)
        {
            DisabledReason = GetEnabledState(IsDeviceFolder, _deviceModuleSelectionState, _pinnedDeviceMemoryState, Subject);
        }

        private void ExplorerSelectionChanged(object sender, IDeviceModuleSelectionState currentSelectionState)
        {
            // Takes the explorer state passed with the event, while the pin state still comes from
            // the field.
            DisabledReason = GetEnabledState(IsDeviceFolder, currentSelectionState, _pinnedDeviceMemoryState, Subject);
        }

        /// <summary>
        /// In None or Device mode, only a device folder is disabled, and only when another memory
        /// is pinned. In DriveModule mode, every device folder is disabled, and so is any other
        /// folder while a different memory is pinned. Any other mode returns empty. Example:
        /// DriveModule mode, a non-device folder, nothing pinned gives empty, so the folder is
        /// enabled.
        /// </summary>
        private static string GetEnabledState(bool isDeviceFolder, IDeviceModuleSelectionState explorerSelectionState,
            PinnedDeviceMemoryState pinnedDeviceMemoryState, Folder folder)
        {
            if (explorerSelectionState.CurrentSelectionMode == SelectionMode.None ||
                explorerSelectionState.CurrentSelectionMode == SelectionMode.Device)
            {
                // Model.Name is read only when pinning blocks, and IsEnabledFromPinning returns
                // true for a null Model, so Model is non-null here.
                if (isDeviceFolder && !IsEnabledFromPinning(pinnedDeviceMemoryState.Model, folder))
                    return $"Device memory {pinnedDeviceMemoryState.Model.Name} is pinned for editing";
            }
            else if (explorerSelectionState.CurrentSelectionMode == SelectionMode.DriveModule)
            {
                // Both causes share one message.
                if (isDeviceFolder || !IsEnabledFromPinning(pinnedDeviceMemoryState.Model, folder))
                    return "De-select drive modules to be able to view and edit device memory folders";
            }

            return string.Empty;
        }

        public bool IsEnabled => string.IsNullOrWhiteSpace(DisabledReason);

        public string DisabledReason
        {
            get => _disabledReason;
            private set
            {
                SetProperty(ref _disabledReason, value);
                // Raised even when SetProperty reported no change, so bindings re-read IsEnabled
                // on every recompute.
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        public void StartDrag(IDragInfo dragInfo)
        {
            // Non-device folders leave dragInfo.Data unset, so nothing is carried.
            if (Subject.IsDeviceFolder)
            {
                // All or nothing: a single item that is not a DriveModulePresetInfo cancels the
                // whole drag.
                if (Subject.SubItems.Any(i => !(i is DriveModulePresetInfo)))
                {
                    return;
                }

                var presetInfoList = new List<PresetDragDropDataObject>();
                foreach (var info in Subject.SubItems)
                {
                    var driveModulePresetInfo = (DriveModulePresetInfo)info;
                    // FetchById is deferred inside the delegate, so no preset is loaded while the
                    // drag starts. An empty folder still yields an empty list.
                    presetInfoList.Add(new PresetDragDropDataObject(this,
                        () => _presetProvider.FetchById(driveModulePresetInfo.Id), driveModulePresetInfo.Name,
                        driveModulePresetInfo.OutputCount, driveModulePresetInfo.SlotNumber));
                }

                dragInfo.Data = new PresetDragDropDeviceFolderDataObject(presetInfoList, Name);
            }
        }

        public bool CanStartDrag(IDragInfo dragInfo)
        {
            // Every folder advertises Copy, including those for which StartDrag sets no data.
            dragInfo.Effects = System.Windows.DragDropEffects.Copy;
            return true;
        }

        public void Dropped(IDropInfo dropInfo)
        {
            // do nothing
        }

        public void DragDropOperationFinished(System.Windows.DragDropEffects operationResult, IDragInfo dragInfo)
        {
            // do nothing
        }

        public void DragCancelled()
        {
            // do nothing
        }

        public bool TryCatchOccurredException(Exception exception)
        {
            // Returning true after logging marks the exception as handled for the drag-and-drop
            // library.
            CrashLogger.LogException(exception);
            return true;
        }

        /// <summary>
        /// A second call does nothing; the handlers are removed only on the disposing path.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    Subject.PropertyChanged -= Subject_PropertyChanged;
                    _deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
                    _pinnedDeviceMemoryState.SelectionChanged -= PinnedDeviceMemorySelectionChanged;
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
