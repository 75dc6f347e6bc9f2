/*
 * Wraps a DriveModulePresetInfo as one entry in a preset list. It copies the preset's name and
 * slot number into local fields and writes user edits back to it, and it lets the entry be dragged
 * as a PresetDragDropDataObject. It listens to the device-module selection state and the pinned
 * device memory state, and recomputes DisabledReason whenever either one changes; IsEnabled is
 * derived from that text. Changes to Subject's name, slot and altered flag are forwarded to the
 * view. Dispose removes all three event subscriptions, which otherwise keep this instance
 * referenced from the shared states and the subject.
 */
using GongSolutions.Wpf.DragDrop;
using Prism.Mvvm;

using Daltetia.Host.Infrastructure;

using Daltetia.ModuleConfig;

using Daltetia.ModulePreset.Infrastructure;

using Daltetia.OemModulePreset.Features.Module.Providers;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
	[DebuggerDisplay("{Name} {ChannelCount}-Channel  Selected:{IsSelected}")]
	sealed class PresetInfoViewModel : BindableBase, IDragSource, IDisposable
	{
		#region Member Fields

		private string _name;
		private bool _isSelected;
		private bool _isEditingName;
		private int _slotNumber;
		private bool _isEditingSlotNumber;
		private string _disabledReason;
		private bool _isDisposed;

		/// <summary>
		/// Both states are passed in and read by this class. It subscribes to their
		/// SelectionChanged events and unsubscribes in Dispose.
		/// </summary>
		private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
		private readonly PinnedDeviceMemoryState _pinnedDeviceMemoryState;

		#endregion

		#region Ctors

		internal PresetInfoViewModel(DriveModulePresetInfo subject,
			IDeviceModuleSelectionState deviceModuleSelectionState,
			PinnedDeviceMemoryState pinnedDeviceMemoryState)
		{
			Subject = subject;

			_deviceModuleSelectionState = deviceModuleSelectionState;

			_pinnedDeviceMemoryState = pinnedDeviceMemoryState;
			_pinnedDeviceMemoryState.SelectionChanged += RepositoryDeviceMemoryPinned;

			_deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;

			// The fields are set directly rather than through the setters, so construction writes
			// nothing back to Subject and raises no notifications.
			_name = subject.Name;

			_slotNumber = subject.SlotNumber;

			Subject.PropertyChanged += Subject_PropertyChanged;

			// Computed once here because the two handlers run only on later selection changes.
			DisabledReason = GetEnabledState(_deviceModuleSelectionState, _pinnedDeviceMemoryState, ChannelCount);
		}

		#endregion

		#region Event Handlers

		private void RepositoryDeviceMemoryPinned(object sender, RepositoryDeviceMemoryViewModel e)
		{
			DisabledReason = GetEnabledState(_deviceModuleSelectionState, _pinnedDeviceMemoryState, ChannelCount);
		}

		private void ExplorerSelectionChanged(object sender, IDeviceModuleSelectionState currentSelectionState)
		{
			DisabledReason = GetEnabledState(_deviceModuleSelectionState, _pinnedDeviceMemoryState, ChannelCount);
		}

		/// <summary>
		/// Returns an empty string when the preset is usable, and otherwise a message for the view.
		/// A pinned device memory overrides every other check. Device mode always disables the
		/// preset. In DriveModule mode, at least one selected module must have exactly channelCount
		/// outputs: a 4-channel preset with modules of 2 and 4 outputs is enabled, but with only
		/// 2-output modules it is not. Any other mode returns an empty string.
		/// </summary>
		private static string GetEnabledState(IDeviceModuleSelectionState currentSelectionState, PinnedDeviceMemoryState pinnedDeviceMemoryState, int channelCount)
		{
			if (pinnedDeviceMemoryState.Model != null) return string.Empty;
			if (currentSelectionState.CurrentSelectionMode == SelectionMode.Device) return "Select a device memory folder to load into the selected device or de-select device(s) to cancel";
			if (currentSelectionState.CurrentSelectionMode == SelectionMode.DriveModule && !currentSelectionState.SelectedModules.Any(d => d.Outputs.Count() == channelCount)) return $"Does not match selected module(s) channel count ({channelCount})";
			return string.Empty;
		}

		#endregion

		#region Public Members

		public override string ToString()
		{
			return $"{Name} {ChannelCount}-Channel #{Subject.Id}";
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				SetProperty(ref _isSelected, value);
			}
		}

		public bool IsEditingName
		{
			get
			{
				return _isEditingName;
			}
			set
			{
				SetProperty(ref _isEditingName, value);
			}
		}

		public bool IsEditingSlotNumber
		{
			get
			{
				return _isEditingSlotNumber;
			}
			set
			{
				SetProperty(ref _isEditingSlotNumber, value);
			}
		}

		public bool IsAltered { get { return Subject.IsAltered; } }

		public bool IsEnabled => string.IsNullOrWhiteSpace(DisabledReason);

		public string DisabledReason
		{
			get { return _disabledReason; }
			private set
			{
				SetProperty(ref _disabledReason, value);
				// IsEnabled is derived from DisabledReason, so it is raised by hand, even when
				// SetProperty found no change.
				RaisePropertyChanged(nameof(IsEnabled));
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// Subject is written only when the value really changed.
				if (!SetProperty(ref _name, value)) return;
				Subject.Name = value;
			}
		}

		public int ChannelCount
		{
			get
			{
				return Subject.OutputCount;
			}
		}

		public DriveModulePresetInfo Subject { get; }

		/// <summary>
		/// Matches Subject's property names against this class's own names, so both types must use
		/// Name, IsAltered and SlotNumber. The fields are assigned directly so nothing is written
		/// back into Subject.
		/// </summary>
		private void Subject_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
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
					_slotNumber = Subject.SlotNumber;
					RaisePropertyChanged(nameof(SlotNumber));
					break;
				default:
					break;
			}

		}

		public void StartDrag(IDragInfo dragInfo)
		{
			// The payload carries a delegate that fetches the current preset by Id from the root's
			// provider, not the preset content. The provider must implement
			// IProvisionalPresetRepositoryProvider when the delegate runs, or the cast throws.
			var dataObject = new PresetDragDropDataObject(this, () => ((IProvisionalPresetRepositoryProvider)Subject.Root.Provider).FetchCurrent(Subject.Id), Name, ChannelCount, Subject.SlotNumber);
			dragInfo.Data = dataObject;
		}

		public bool CanStartDrag(IDragInfo dragInfo)
		{
			// Every preset may be dragged, and both copy and move are offered.
			dragInfo.Effects = System.Windows.DragDropEffects.Copy | System.Windows.DragDropEffects.Move;
			return true;
		}

		public void Dropped(IDropInfo dropInfo)
		{
		}

		public void DragDropOperationFinished(System.Windows.DragDropEffects operationResult, IDragInfo dragInfo)
		{
		}

		public void DragCancelled()
		{
		}

		public bool TryCatchOccurredException(Exception exception)
		{
			return true;
		}

		public int SlotNumber
		{
			get
			{
				return _slotNumber;
			}

			set
			{
				// Values outside 1 to 50 are dropped with no notification; for example 0 or 51
				// leaves both _slotNumber and Subject unchanged.
				if (value < 1) return;
				if (value > 50) return;

				if (!SetProperty(ref _slotNumber, value))
				{
					return;
				}

				Subject.SlotNumber = value; 
			}
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Only detaches event handlers. _isDisposed makes any later call do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					_pinnedDeviceMemoryState.SelectionChanged -= RepositoryDeviceMemoryPinned;
					_deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
					Subject.PropertyChanged -= Subject_PropertyChanged;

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
