/*
 * Wraps a Folder node for the preset explorer. It mirrors the folder's name, device-folder flag
 * and lock flag as bindable properties, and writes name edits back to the folder. It also listens
 * to the device module selection state and the pinned device memory state. Whenever either changes
 * it recomputes DisabledReason, so IsEnabled follows both. As a drag source it offers a device
 * folder's presets as one payload, and each preset is fetched from the library provider only when
 * its lambda runs. The constructor subscribes to three events that only Dispose removes, so each
 * instance must be disposed to detach it from the shared states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using CountlyAnalytics;
using GongSolutions.Wpf.DragDrop;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.UserModulePreset.Features.Module.Providers;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
	[DebuggerDisplay("{Name} Selected:{IsSelected}")]
	internal sealed class FolderViewModel : BindableBase, IDisposable, IDragSource
	{
		public Folder Subject { get; }

		/// <summary>
		/// SubItems.Count() enumerates the folder's items on every call. The trailing bracket names
		/// this type.
		/// </summary>
		public override string ToString()
		{
			var selected = IsSelected ? " Selected" : string.Empty;
			return $"{Name} folder {Subject.SubItems.Count()} items {selected} [{typeof(FolderViewModel).Name}]";
		}

		private bool _isSelected;
		public string Name
		{
			get => _name;
			set
			{
				// Writes through to the folder only when the value really changed. If the folder
				// then raises PropertyChanged for Name, the handler assigns the field directly
				// instead of calling this setter, so there is no loop.
				if (SetProperty(ref _name, value))
				{
					Subject.Name = value;
				}
			}
		}

		private string _name;

		public bool IsEditingName
		{
			get => _isEditingName;
			set => SetProperty(ref _isEditingName, value);
		}
		private bool _isEditingName;

		public bool IsSelected
		{
			get => _isSelected;
			set => SetProperty(ref _isSelected, value);
		}
		public bool IsDeviceFolder => Subject.IsDeviceFolder;

		/// <summary>
		/// Read-only only when the root's provider implements IPresetLibraryReadOnly and reports
		/// true. Any other provider counts as writable.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				if (Subject.Root.Provider is IPresetLibraryReadOnly readOnly)
				{
					return readOnly.IsReadOnly;
				}
				return false;
			}
		}

		public int SortNumber => 1;

		/// <summary>
		/// Keeps the cached _name in step with the folder and forwards the folder flags this view
		/// model exposes. Other property names are ignored.
		/// </summary>
		private void Subject_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(Subject.Name):
					_name = Subject.Name;
					RaisePropertyChanged(nameof(Name));
					break;
				case nameof(Subject.IsDeviceFolder):
					RaisePropertyChanged(nameof(IsDeviceFolder));
					break;
				case nameof(Subject.IsLocked):
					RaisePropertyChanged(nameof(IsLocked));
					break;
				default:
					break;
			}
		}

		public bool IsLocked => Subject.IsLocked;

		/// <summary>
		/// DisabledReason is computed once here because the selection handlers only run on later
		/// changes. The provider is kept for the deferred preset fetch in StartDrag.
		/// </summary>
		public FolderViewModel(
			Folder subject,
			IUserDriveModulePresetLibraryProvider _presetLibProvider,
			IDeviceModuleSelectionState deviceModuleSelectionState,
			PinnedDeviceMemoryState pinnedDeviceMemoryState)
		{
			Subject = subject;
			subject.PropertyChanged += Subject_PropertyChanged;
			_name = subject.Name;

			_presetProvider = _presetLibProvider;
			_deviceModuleSelectionState = deviceModuleSelectionState;
			_pinnedDeviceMemoryState = pinnedDeviceMemoryState;
			_deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;
			_pinnedDeviceMemoryState.SelectionChanged += PinnedDeviceMemorySelectionChanged;

			DisabledReason = GetEnabledState(IsDeviceFolder, _deviceModuleSelectionState, _pinnedDeviceMemoryState, subject);
		}

		private static bool IsEnabledFromPinning(RepositoryDeviceMemoryViewModel pinState, Folder folder)
		{
			// folder selected is not "disabled" when
			// - no pins are selected
			// - pin is on this folder
			return pinState == null ||
				!pinState.IsPinned ||
				pinState.SubjectEquals(folder);
		}

		/// <summary>
		/// Both selection handlers recompute the reason from scratch rather than adjusting the old
		/// one. This means the order in which the two states fire does not matter.
		/// </summary>
		private void PinnedDeviceMemorySelectionChanged(object sender, RepositoryDeviceMemoryViewModel e)
		{
			DisabledReason = GetEnabledState(IsDeviceFolder, _deviceModuleSelectionState, _pinnedDeviceMemoryState, Subject);
		}

		private void ExplorerSelectionChanged(object sender, IDeviceModuleSelectionState currentSelectionState)
		{
			DisabledReason = GetEnabledState(IsDeviceFolder, currentSelectionState, _pinnedDeviceMemoryState, Subject);
		}

		/// <summary>
		/// Get enabled state
		/// </summary>
		/// <param name="isDeviceFolder"></param>
		/// <param name="explorerSelectionState"></param>
		/// <param name="pinnedDeviceMemoryState"></param>
		/// <param name="subject"></param>
		/// <returns>Empty if folder is enabled, otherwise the reason it is disabled</returns>
		/// <remarks>
		/// Disabled if a device folder is not the pinned device memory,
		/// or if drive modules are selected and the folder is a device folder or not the pinned device memory
		/// </remarks>
		private static string GetEnabledState(
			bool isDeviceFolder,
			IDeviceModuleSelectionState explorerSelectionState,
			PinnedDeviceMemoryState pinnedDeviceMemoryState,
			Folder subject)
		{
			// In Device or None mode only device folders can be disabled, and only while some
			// other device memory is pinned. For example, pinning memory A leaves device folder A
			// enabled, disables device folder B, and leaves every non-device folder enabled. The
			// message can read Model.Name safely because reaching it requires Model to be
			// non-null.
			if (explorerSelectionState.CurrentSelectionMode == SelectionMode.Device
				|| explorerSelectionState.CurrentSelectionMode == SelectionMode.None)
			{
				if (isDeviceFolder && !IsEnabledFromPinning(pinnedDeviceMemoryState.Model, subject))
					return $"Device memory {pinnedDeviceMemoryState.Model.Name} is pinned for editing";
			}
			
			else if (explorerSelectionState.CurrentSelectionMode == SelectionMode.DriveModule)
			{
				// In DriveModule mode every device folder is disabled. A non-device folder is also
				// disabled whenever a pin exists that is not on it. Any other mode falls through
				// to enabled.
				if (isDeviceFolder || !IsEnabledFromPinning(pinnedDeviceMemoryState.Model, subject))
					return $"De-select drive modules to be able to view and edit device memory folders ";
			}
			return string.Empty;
		}

		/// <summary>
		/// Enabled means an empty or whitespace reason, which matches the empty string
		/// GetEnabledState returns.
		/// </summary>
		public bool IsEnabled => string.IsNullOrWhiteSpace(DisabledReason);

		public string DisabledReason
		{
			get { return _disabledReason; }
			// IsEnabled is raised on every assignment, even when SetProperty found the reason
			// unchanged.
			private set
			{
				_ = base.SetProperty(ref _disabledReason, value);
				RaisePropertyChanged(nameof(IsEnabled));
			}
		}
		private string _disabledReason;

		/// <summary>
		/// Only a device folder in a writable library produces a payload; otherwise dragInfo.Data
		/// stays unset. Each entry captures the preset's id, name, output count and slot, and
		/// defers FetchById until its lambda is invoked.
		/// </summary>
		public void StartDrag(IDragInfo dragInfo)
		{
			if (Subject.IsDeviceFolder && (!(Subject.Root.Provider is IPresetLibraryReadOnly readOnly) || !readOnly.IsReadOnly))
			{
				// A single non-preset item cancels the whole drag. An empty folder passes this
				// check and yields an empty list.
				if (Subject.SubItems.Any(i => !(i is DriveModulePresetInfo)))
				{
					// only drag preset info
					return;
				}
				var data = new List<PresetDragDropDataObject>();
				foreach (NodeBase item in Subject.SubItems)
				{
					DriveModulePresetInfo p = (DriveModulePresetInfo)item;
					data.Add(new PresetDragDropDataObject(this, () => _presetProvider.FetchById(p.Id), p.Name, p.OutputCount, p.SlotNumber));
				}

				dragInfo.Data = new PresetDragDropDeviceFolderDataObject(data, Name);
			}
		}

		/// <summary>
		/// Permits a copy-drag from any folder in a writable library. This includes non-device
		/// folders, for which StartDrag sets no data.
		/// </summary>
		public bool CanStartDrag(IDragInfo dragInfo)
		{
			if (Subject.Root.Provider is IPresetLibraryReadOnly readOnly && readOnly.IsReadOnly)
				return false;
			dragInfo.Effects = DragDropEffects.Copy;
			return true;
		}

		public void Dropped(IDropInfo dropInfo)
		{
		}

		public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
		{
			// do nothing
		}

		public void DragCancelled()
		{
			// do nothing
		}

		/// <summary>
		/// Logs the exception and returns true, telling the drag-drop library it was handled.
		/// </summary>
		public bool TryCatchOccurredException(Exception exception)
		{
			CrashLogger.LogException(exception);
			return true;
		}

		#region Properties
		private IUserDriveModulePresetLibraryProvider _presetProvider;
		#endregion

		#region IDisposable Support

		/// <summary>
		/// The flag makes repeat calls do nothing, so each handler is removed at most once.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					_deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
					_pinnedDeviceMemoryState.SelectionChanged -= PinnedDeviceMemorySelectionChanged;
					Subject.PropertyChanged -= Subject_PropertyChanged;
				}
				_isDisposed = true;
			}
		}

		/// <summary>
		/// Dispose Implementation
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private bool _isDisposed = false;
		private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
		private readonly PinnedDeviceMemoryState _pinnedDeviceMemoryState;
		#endregion
	}
}
