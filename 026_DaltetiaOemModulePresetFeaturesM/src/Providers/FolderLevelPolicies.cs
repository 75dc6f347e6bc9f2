/*
 * Drag-over policies that decide which drop effect a drag shows over preset folders and folder
 * levels. Each class is exported as an IDragOverPolicyProvider under metadata naming the dragged
 * item type and the target view-model type, and its Execute sets dropInfo.Effects. Copy and Move
 * correspond to the effects named in the drop providers' metadata, and holding the Control key
 * turns a move into a copy.
 */
using System;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Daltetia.OemModulePreset.Features.Module.ViewModel;
using System.ComponentModel.Composition;
using Daltetia.ModulePreset.Infrastructure;
using Prism.Services.Dialogs;
using Daltetia.ModuleConfig;
using System.Linq;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.OemModulePreset.Features.Module.Properties;

namespace Daltetia.OemModulePreset.Features.Module.Providers {

	[Export(typeof(IDragOverPolicyProvider))]
	[DragOverPolicyMetadata(typeof(PresetInfoViewModel), typeof(FolderLevelViewModel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DragPresetOverFolderLevelPolicy : IDragOverPolicyProvider {
		public override string ToString() => Resources.String7;

		/// <summary>
		/// A preset over its own folder level, or over a device folder, can only be copied.
		/// Elsewhere, holding Control gives Copy and a plain drag gives Move.
		/// </summary>
		public void Execute(IDropInfo dropInfo, object targetItem) {
			var payload = (PresetDragDropDataObject)dropInfo.Data;
			var preset = (PresetInfoViewModel)payload.SourceItem;
			var target = (FolderLevelViewModel)targetItem;

			if (ReferenceEquals(target.Subject, preset.Subject.Parent) || target.IsDeviceFolder) {
				dropInfo.Effects = System.Windows.DragDropEffects.Copy;
			} else {
				dropInfo.Effects = dropInfo.KeyStates.HasFlag(DragDropKeyStates.ControlKey) ?
					DragDropEffects.Copy : DragDropEffects.Move;
			}
		}
	}

	[Export(typeof(IDragOverPolicyProvider))]
	[DragOverPolicyMetadata(typeof(DriveModuleDragDropPayload), typeof(FolderLevelViewModel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DragDriveModuleOverFolderLevelPolicy : IDragOverPolicyProvider {
		public override string ToString() => Resources.String9;

		/// <summary>
		/// A drive module over a folder level is offered only as a copy.
		/// </summary>
		public void Execute(IDropInfo dropInfo, object targetItem) {
			dropInfo.Effects = DragDropEffects.Copy;
		}
	}

	[Export(typeof(IDragOverPolicyProvider))]
	[DragOverPolicyMetadata(typeof(PresetInfoViewModel), typeof(FolderViewModel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DragPresetOverFolderPolicy : IDragOverPolicyProvider {
		public override string ToString() => Resources.String6;

		/// <summary>
		/// Unlike the folder-level policy, a preset over the folder that already holds it gets
		/// None, so the drop is refused there.
		/// </summary>
		public void Execute(IDropInfo dropInfo, object targetItem) {
			var payload = (PresetDragDropDataObject)dropInfo.Data;
			var preset = (PresetInfoViewModel)payload.SourceItem;
			var target = (FolderViewModel)targetItem;

			if (ReferenceEquals(target.Subject, preset.Subject.Parent)) {
				dropInfo.Effects = DragDropEffects.None;
			} else {
				dropInfo.Effects = dropInfo.KeyStates.HasFlag(DragDropKeyStates.ControlKey) ?
					DragDropEffects.Copy : DragDropEffects.Move;
			}
		}
	}

	[Export(typeof(IDragOverPolicyProvider))]
	[DragOverPolicyMetadata(typeof(DriveModuleDragDropPayload), typeof(FolderViewModel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DragDriveModuleOverFolderPolicy : IDragOverPolicyProvider {
		public override string ToString() => Resources.String9;

		public void Execute(IDropInfo dropInfo, object targetItem) {
			dropInfo.Effects = DragDropEffects.Copy;
		}
	}

	// folder drops
	[Export(typeof(IDragOverPolicyProvider))]
	[DragOverPolicyMetadata(typeof(FolderViewModel), typeof(FolderViewModel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DragFolderOverFolderPolicy : IDragOverPolicyProvider {
		public override string ToString() => Resources.String8;

		public void Execute(IDropInfo dropInfo, object targetItem) {
			var sourceItem = (FolderViewModel)dropInfo.Data;
			var target = (FolderViewModel)targetItem;

			// Except yields the distinct elements of the source path that are missing from the
			// target path, and when none remain the drop is refused. For source [A, B] and target
			// [A, B, C] nothing remains, so the effect is None. For source [A, D], D remains, and
			// the Control key picks Copy or Move.
			var targetPath = target.Subject.Path;
			var sourcePath = sourceItem.Subject.Path;
			var dragPath = sourcePath.Except(targetPath);

			if (!dragPath.Any()) {
				dropInfo.Effects = DragDropEffects.None;
				return;
			}

			dropInfo.Effects = dropInfo.KeyStates.HasFlag(DragDropKeyStates.ControlKey) ?
				DragDropEffects.Copy : DragDropEffects.Move;
		}
	}

	[Export(typeof(IDragOverPolicyProvider))]
	[DragOverPolicyMetadata(typeof(DataObject), typeof(FolderLevelViewModel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DragWindowsObjectOverFolderPolicy : IDragOverPolicyProvider, IDisposable {
		private readonly IDropPayloadDragOverEffectsProvider _effectsProvider;

		[ImportingConstructor]
		public DragWindowsObjectOverFolderPolicy(DefaultDropListEffectsProviders effectsProvider) {
			// Only the PresetLibrariesFiles provider from the injected set is kept and used.
			_effectsProvider = effectsProvider.PresetLibrariesFiles;
		}

		public override string ToString() => "Drag over/Policy Preset -> Windows Object Drag";

		/// <summary>
		/// Returns without touching Effects when the target is not a folder level or its library
		/// reports itself read-only. Otherwise the effects provider decides.
		/// </summary>
		public void Execute(IDropInfo dropInfo, object targetItem) {
			if (!(targetItem is FolderLevelViewModel level))
				return;
			if (level.Subject.Root.Provider is IPresetLibraryReadOnly readOnlyLibrary && readOnlyLibrary.IsReadOnly)
				return;
			_effectsProvider.Apply(dropInfo);
		}

		/// <summary>
		/// Releases the held effects provider through TypeExtensions.DisposeOf.
		/// </summary>
		public void Dispose() {
			TypeExtensions.DisposeOf(_effectsProvider);
		}
	}
}
