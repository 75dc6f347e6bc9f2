/*
 * Presents one library preset to the folder views. It mirrors the preset's name, slot number and
 * altered flag, decides from the explorer selection and the pinned device memory whether the
 * preset can be used, and acts as a drag source. Edits to Name and SlotNumber are written to the
 * preset, and the preset's own changes come back into the fields without being written again.
 * Dispose detaches all three event handlers; until it is called, the preset and both shared states
 * keep this object reachable.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.Providers;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Wraps a library preset for the folder levels. Name and slot number are kept in sync with the
    /// preset both ways, and DisabledReason follows the explorer selection and the pinned device
    /// memory. Dragging it carries a PresetDragDropDataObject.
    /// </summary>
    [DebuggerDisplay("{Name} {ChannelCount}-Channel  Selected:{IsSelected}")]
    internal sealed class PresetInfoViewModel : BindableBase, IDragSource, IDisposable
    {
        /// <summary>
        /// Both states are shared with other view models; their SelectionChanged events drive
        /// DisabledReason.
        /// </summary>
        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        private readonly PinnedDeviceMemoryState _pinnedDeviceMemoryState;
        private string _name;
        private int _slotNumber;
        private bool _isSelected;
        private bool _isEditingName;
        private string _disabledReason;
        private bool _isDisposed;

        internal PresetInfoViewModel(DriveModulePresetInfo subject,
            IDeviceModuleSelectionState deviceModuleSelectionState,
            PinnedDeviceMemoryState pinnedDeviceMemoryState)
        {
            Subject = subject;
            _deviceModuleSelectionState = deviceModuleSelectionState;
            _pinnedDeviceMemoryState = pinnedDeviceMemoryState;
            // These local copies let the setters detect a real change. Subject_PropertyChanged
            // keeps them current.
            _name = subject.Name;
            _slotNumber = subject.SlotNumber;

            // Each subscription gives the source a reference to this object, so Dispose must
            // remove all three.
            Subject.PropertyChanged += Subject_PropertyChanged;
            _pinnedDeviceMemoryState.SelectionChanged += PinnedDeviceMemorySelectionChanged;
            _deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;

            // The reason is computed once here. After that it is recomputed only when either state
            // raises SelectionChanged.
            DisabledReason = GetEnabledState(_deviceModuleSelectionState, _pinnedDeviceMemoryState, ChannelCount);
        }

        public DriveModulePresetInfo Subject { get; }

        /// <summary>
        /// GetEnabledState compares this count with each selected module's number of outputs.
        /// </summary>
        public int ChannelCount => Subject.OutputCount;

        public bool IsAltered => Subject.IsAltered;

        public bool IsLocked => Subject.IsLocked;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsEditingName
        {
            get => _isEditingName;
            set => SetProperty(ref _isEditingName, value);
        }

        public string Name
        {
            get => _name;
            set
            {
                // Only a real change goes to Subject; a rename coming from Subject sets the field
                // directly and does not write back.
                if (!SetProperty(ref _name, value)) return;
                Subject.Name = value;
            }
        }

        public int SlotNumber
        {
            get => _slotNumber;
            set
            {
                // Device memory has the slots 1 to 50; other values are ignored.
                if (value < 1 || value > 50) return;
                if (!SetProperty(ref _slotNumber, value)) return;
                Subject.SlotNumber = value;
            }
        }

        /// <summary>
        /// Null, empty and whitespace all count as enabled.
        /// </summary>
        public bool IsEnabled => string.IsNullOrWhiteSpace(DisabledReason);

        public string DisabledReason
        {
            get => _disabledReason;
            private set
            {
                // SetProperty raises DisabledReason only on a change, but IsEnabled is raised on
                // every assignment, even when the reason is unchanged.
                SetProperty(ref _disabledReason, value);
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// The id is included, so two presets with the same name and channel count still print
        /// differently.
        /// </summary>
        public override string ToString() => $"{Name} {ChannelCount}-Channel #{Subject.Id}";

        /// <summary>
        /// Both handlers ignore their arguments and read the stored states instead.
        /// </summary>
        private void PinnedDeviceMemorySelectionChanged(object sender, RepositoryDeviceMemoryViewModel e)
        {
            DisabledReason = GetEnabledState(_deviceModuleSelectionState, _pinnedDeviceMemoryState, ChannelCount);
        }

        private void ExplorerSelectionChanged(object sender, IDeviceModuleSelectionState e)
        {
            DisabledReason = GetEnabledState(_deviceModuleSelectionState, _pinnedDeviceMemoryState, ChannelCount);
        }

        /// <summary>
        /// Empty means enabled. A pinned device memory enables every preset. With devices selected a
        /// device memory folder is needed instead. With drive modules selected at least one of them
        /// must have as many outputs as the preset has channels.
        /// </summary>
        private static string GetEnabledState(IDeviceModuleSelectionState selectionState, PinnedDeviceMemoryState pinnedDeviceMemoryState, int channelCount)
        {
            // This check comes first, so a pinned device memory overrides any selection mode.
            if (pinnedDeviceMemoryState.Model != null) return string.Empty;
            // In Device mode, the message is returned whatever the preset's channel count.
            if (selectionState.CurrentSelectionMode == SelectionMode.Device)
                return "Select a device memory folder to load into the selected device or de-select device(s) to cancel";
            // For example, with channelCount 4 and selected modules of 2 and 6 outputs, the
            // mismatch text is returned; adding a 4-output module clears it. In DriveModule mode
            // with no module selected, Any is false, so the text is also returned.
            if (selectionState.CurrentSelectionMode == SelectionMode.DriveModule && !selectionState.SelectedModules.Any(d => d.Outputs.Count() == channelCount))
                return $"Does not match selected module(s) channel count ({channelCount})";
            return string.Empty;
        }

        private void Subject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other property name, IsLocked included, raises nothing here.
            switch (e.PropertyName)
            {
                case nameof(Name):
                    _name = Subject.Name;
                    RaisePropertyChanged(nameof(Name));
                    break;
                case nameof(IsAltered):
                    RaisePropertyChanged(nameof(IsAltered));
                    break;
                case nameof(SlotNumber):
                    // The slot taken from Subject skips the 1 to 50 check that the setter applies.
                    _slotNumber = Subject.SlotNumber;
                    RaisePropertyChanged(nameof(SlotNumber));
                    break;
            }
        }

        #region IDragSource

        /// <summary>
        /// Every preset can be dragged, whatever its DisabledReason, and both copy and move are
        /// offered.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            dragInfo.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            return true;
        }

        /// <summary>
        /// The lambda casts Subject.Root.Provider only when it runs, so a provider that does not
        /// implement IProvisionalPresetRepositoryProvider fails with InvalidCastException at fetch
        /// time, not here.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            // The preset body is fetched only when a drop target asks for it.
            dragInfo.Data = new PresetDragDropDataObject(this,
                () => ((IProvisionalPresetRepositoryProvider)Subject.Root.Provider).FetchCurrent(Subject.Id),
                Name, ChannelCount, Subject.SlotNumber);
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

        /// <summary>
        /// Returns true for every exception, so each one raised during a drag is reported to the
        /// drag-drop library as handled.
        /// </summary>
        public bool TryCatchOccurredException(Exception exception) => true;

        #endregion

        public void Dispose()
        {
            // The flag makes any later call return at once.
            if (_isDisposed) return;
            _isDisposed = true;
            _pinnedDeviceMemoryState.SelectionChanged -= PinnedDeviceMemorySelectionChanged;
            _deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
            Subject.PropertyChanged -= Subject_PropertyChanged;
        }
    }
}
