/*
 * Drop handlers that carry out drag-and-drop copies and moves onto preset folders and folder
 * levels. Each class is exported as an IDropPayloadAgentProvider whose metadata pairs a payload
 * type, a target view-model type and a drop effect. Apply unwraps the payload and the target view
 * model and works on their Subject models. When source and destination are the same library
 * instance, the library duplicates the preset and a new entry is added under a name from a fresh
 * ObjectNamingStrategyProvider export, which is disposed after use. The preset providers report
 * the end of their work through Complete.
 */
using Daltetia.Host.Infrastructure;
using System.ComponentModel.Composition;
using System.Windows;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModuleConfig;
using GongSolutions.Wpf.DragDrop;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System;
using Daltetia.OemModulePreset.Features.Module.ViewModel;
using Daltetia.OemModulePreset.Features.Module.Properties;
using Prism.Services.Dialogs;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.OemModulePreset.Features.Module.Providers {
	// Folder level data drops
	[Export(typeof(IDropPayloadAgentProvider))]
	[DropPayloadAgentProviderMetadata(typeof(DevicePresetDropDataObject), typeof(FolderLevelViewModel), DragDropEffects.Copy)]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DropCopyDevicePreset2FolderLevelProvider : CopyDevicePreset2FolderLevelProvider, IDropPayloadAgentProvider {
		public override string ToString() {
            return Resources.String5;
        }

		/// <summary>
		/// Takes the payload from dropInfo.Data first and falls back to the drag source's data, so
		/// the drop works whichever of the two carries the DevicePresetDropDataObject. If neither
		/// does, an InvalidCastException names both values. The copy then runs in the base class's
		/// Apply with no cancellation.
		/// </summary>
		public void Apply(IDropInfo dropInfo, object targetItem) {
			DevicePresetDropDataObject payload = null;
			var sender = dropInfo.Data as DevicePresetDropDataObject;
			if (sender != null)
				payload = sender;
			else {
				var item = dropInfo.DragInfo.Data as DevicePresetDropDataObject;
				if (item != null)
					payload = item;
				else {
					throw new InvalidCastException(
						$"unable to cast {dropInfo.Data} or {dropInfo.DragInfo.Data} to type of DevicePresetDropDataObject");
				}
			}
			var vm = (FolderLevelViewModel)targetItem;
			var subject = vm.Subject;
			Apply(payload.Presets, payload.Device, subject, CancellationToken.None);
		}
	}

	[Export(typeof(IDropPayloadAgentProvider))]
	[DropPayloadAgentProviderMetadata(typeof(DriveModuleDragDropPayload), typeof(FolderLevelViewModel), DragDropEffects.Copy)]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DropCopyDriveModule2FolderLevelProvider : CopyDriveModule2FolderLevelProvider,IDropPayloadAgentProvider {
		public override string ToString() {
            return Resources.String5;
        }

		/// <summary>
		/// Both casts are direct, so a payload or target of another type throws
		/// InvalidCastException. The copy itself is left to the base Apply on the folder level's
		/// Subject.
		/// </summary>
		public void Apply(IDropInfo dropInfo, object targetItem) {
			var payload = (DriveModuleDragDropPayload)dropInfo.Data;
			var vm = (FolderLevelViewModel)targetItem;
			var subject = vm.Subject;
			base.Apply(payload, subject);
		}
	}

	// Folder drop
	[Export(typeof(IDropPayloadAgentProvider))]
	[DropPayloadAgentProviderMetadata(typeof(DriveModuleDragDropPayload), typeof(FolderViewModel), DragDropEffects.Copy)]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DropCopyDriveModule2FolderProvider : CopyDriveModule2FolderLevelProvider, IDropPayloadAgentProvider {
		public override string ToString() {
            return Resources.String4;
        }

		/// <summary>
		/// Accepts either a folder or a folder level as target, and any other target leaves the
		/// drop without effect. A payload that is not a DriveModuleDragDropPayload throws on the
		/// cast.
		/// </summary>
		public void Apply(IDropInfo dropInfo, object targetItem) {
			var payload = (DriveModuleDragDropPayload)dropInfo.Data;
			if (targetItem is FolderViewModel folder) {
				var subject = folder.Subject;
				base.Apply(payload, subject);
			} else {
				if (targetItem is FolderLevelViewModel level) {
					var subject = level.Subject;
					base.Apply(payload, subject);
				}
			}
		}
	}

	[Export(typeof(IDropPayloadAgentProvider))]
	[DropPayloadAgentProviderMetadata(typeof(PresetInfoViewModel), typeof(FolderLevelViewModel), DragDropEffects.Copy)]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DropCopyPreset2FolderLevelProvider : IDropPayloadAgentProvider{
		private readonly ExportFactory<ObjectNamingStrategyProvider> _factory;
		public event EventHandler Complete;
		public override string ToString() => "Drop/Copy Preset -> Folder Level";
		[ImportingConstructor]
		public DropCopyPreset2FolderLevelProvider(ExportFactory<ObjectNamingStrategyProvider> factory) {
			_factory = factory;
		}
		
		public void Apply(IDropInfo dropInfo, object targetItem) {
			var payload = (PresetDragDropDataObject)dropInfo.Data;
			var preset = (PresetInfoViewModel)payload.SourceItem;
			var target = (FolderLevelViewModel)targetItem;
			
			// Dropping onto the folder level that already holds the preset copies nothing but
			// still raises Complete.
			if (ReferenceEquals(preset.Subject.Parent, target.Subject)) {
				Complete?.Invoke(this, null);
				return;
			}
			// Both casts throw InvalidCastException if a library lacks the needed interface. The
			// preset is copied only when source and destination are the same library instance.
			var fromSrc = (IDriveModulePresetLibraryAmendable) preset.Subject.Root.Provider;
			var dest = (IMasterDriveModulePresetLibraryProvider) target.Subject.Root.Provider;
			if (ReferenceEquals(fromSrc, dest)) {
				// within the ultimate database container
				using (var factory = _factory.CreateExport()) {
					// NextName receives the names already present in the target together with the
					// source name. The copy is added with slot 0.
					var name = factory.Value.NextName(target.Subject.SubItems.OfType<DriveModulePresetInfo>()
						.Select(p => p.Name), preset.Subject.Name);
					var id = fromSrc.CopyPreset(preset.Subject.Id);
					target.Subject.AddPreset(name, preset.Subject.OutputCount, id, 0);
				}
				Complete?.Invoke(this, null);
			} else {
				throw new NotImplementedException();
			}
		}
	}

	[Export(typeof(IDropPayloadAgentProvider))]
	[DropPayloadAgentProviderMetadata(typeof(PresetInfoViewModel), typeof(FolderViewModel), DragDropEffects.Copy)]
	[Export(typeof(CopyPresetToFolderDropProvider))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class CopyPresetToFolderDropProvider : IDropPayloadAgentProvider {
		private readonly ExportFactory<ObjectNamingStrategyProvider> _factory;
		public event EventHandler Complete;
		public override string ToString() => "Preset to -> Folder Drop payload provider";
		
		[ImportingConstructor]
		public CopyPresetToFolderDropProvider(ExportFactory<ObjectNamingStrategyProvider> factory) {
			_factory = factory;
		}
		
		/// <summary>
		/// Unpacks the drop and forwards to the detailed Apply with slot -1, which lets the
		/// cross-library path pick a slot itself.
		/// </summary>
		public void Apply(IDropInfo dropInfo, object targetItem) {
			var payload = (PresetDragDropDataObject)dropInfo.Data;
			var preset = (PresetInfoViewModel)payload.SourceItem;
			var folder = (FolderViewModel)targetItem;
			Apply(preset.Name, preset.Subject.Id, preset.ChannelCount, (IDriveModulePresetLibraryAmendable) preset.Subject.Root.Provider,
				folder.Subject, -1);
		}

		/// <summary>
		/// Within the same library instance, the library duplicates the preset by id and the
		/// destination gains an entry named by NextName, with slot 0. Across libraries, the preset
		/// is loaded from the source and written into the destination library through
		/// CopyPresetToFolder. If it cannot be loaded, the method returns without raising Complete.
		/// </summary>
		public void Apply(string name, int presetId, int outputCount, IDriveModulePresetLibraryAmendable sourceProvider, Folder destination, int slotNumber) {
			var dest = (IMasterDriveModulePresetLibraryProvider) destination.Root.Provider;
			if (ReferenceEquals(sourceProvider, dest)) {
				// within the ultimate database container
				using (var factory = _factory.CreateExport()) {
					var newName = factory.Value.NextName(destination.SubItems.OfType<DriveModulePresetInfo>()
							.Select(p => p.Name), name);
					var newId = sourceProvider.CopyPreset(presetId);
					destination.AddPreset(newName, outputCount, newId, 0);
				}
			} else {
				var preset = LoadPreset(presetId, sourceProvider as IDriveModulePresetLibraryConnection);
				if (preset == null)
					return;
				CopyPresetToFolder(destination, name, preset, dest as IDriveModulePresetLibraryAmendable, slotNumber);
			}
			Complete?.Invoke(this, null);
		}

		/// <summary>
		/// Dispatches on the connection's concrete interface. A connection of neither kind, or
		/// null, matches no case and yields null.
		/// </summary>
		public IDriveModuleLibraryPreset LoadPreset(int presetId, IDriveModulePresetLibraryConnection srcDb) {
			IDriveModuleLibraryPreset preset = null;
			switch (srcDb) {
				case IUserDriveModulePresetLibraryProvider usrSrc:
					preset = usrSrc.FetchById(presetId);
					break;
				case IMasterDriveModulePresetLibraryProvider masSrc:
					preset = masSrc.FetchById(presetId);
					break;
			}

			return preset;
		}

		public void CopyPresetToFolder(Folder targetFolder, string presetName, IDriveModuleLibraryPreset srcPreset,
			IDriveModulePresetLibraryAmendable amendableLibrary, int slotNumber = -1) {
			var slot = slotNumber;
			// handle none slot assignment
			if (slot <= 0) {
				// Finds the end of the gap-free run of slots 1, 2, 3 and so on: after sorting, a
				// preset matches when its slot equals its position plus one. Slots 1, 2, 4 match
				// at 1 and 2, giving slot 3. Slots 2, 3 match nothing, giving slot 1, and an empty
				// folder also gives 1.
				var lastSlot = targetFolder.SubItems.OfType<DriveModulePresetInfo>().OrderBy(d => d.SlotNumber)
					.Select((pi, i) => new {
						PresetInfo = pi,
						index = i,
					}).LastOrDefault(d => d.PresetInfo.SlotNumber == (d.index + 1));
				slot = lastSlot == null ? 1 : (lastSlot.PresetInfo.SlotNumber + 1);
			}

			// The library copy is made in the chosen slot before the folder entry is written.
			var id = amendableLibrary.CopyPreset(srcPreset, slot);
			using (var factory = _factory.CreateExport()) {
				var name = factory.Value.NextName(targetFolder.SubItems.OfType<DriveModulePresetInfo>()
					.Select(p => p.Name), presetName);
				// The two values are equal only when the caller passed a positive slot, and then
				// that slot is replaced and committed. A computed slot is at least 1 while
				// slotNumber was 0 or less, so in that case a new entry is added instead.
				if (slot == slotNumber) {
					targetFolder.ReplacePresetNoCommit(presetName, srcPreset.OutputChannels.Count,
						id, slotNumber, DateTime.Now);
					targetFolder.Commit();
				} else {
					targetFolder.AddPreset(name, srcPreset.OutputChannels.Count, id, slot);
				}
			}
		}
	}

	[Export(typeof(IDropPayloadAgentProvider))]
	[DropPayloadAgentProviderMetadata(typeof(PresetInfoViewModel), typeof(FolderLevelViewModel), DragDropEffects.Move)]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DropMovePreset2FolderLevelProvider : IDropPayloadAgentProvider {
		private readonly ExportFactory<ObjectNamingStrategyProvider> _factory;
		public event EventHandler Complete;
		public override string ToString() => Resources.String2;
		[ImportingConstructor]
		public DropMovePreset2FolderLevelProvider(ExportFactory<ObjectNamingStrategyProvider> factory) {
			_factory = factory;
		}
		
		public void Apply(IDropInfo dropInfo, object targetItem) {
			var payload = (PresetDragDropDataObject)dropInfo.Data;
			var preset = (PresetInfoViewModel)payload.SourceItem;
			var target = (FolderLevelViewModel)targetItem;
			// A move needs both libraries to be IMasterDriveModulePresetLibraryProvider. Within
			// one instance, the preset's model moves to the target under a name from NextName, and
			// then Complete is raised.
			var sourceLib = (IMasterDriveModulePresetLibraryProvider) preset.Subject.Root.Provider;
			var destLib = (IMasterDriveModulePresetLibraryProvider) target.Subject.Root.Provider;
			if (ReferenceEquals(sourceLib, destLib)) {
				using (var factory = _factory.CreateExport()) {
					var name = factory.Value.NextName(target.Subject.SubItems.OfType<DriveModulePresetInfo>()
						.Select(p => p.Name), preset.Subject.Name);
					preset.Subject.MoveTo(target.Subject, name);
				}
				
				Complete?.Invoke(this, null);
			} else {
				throw new NotImplementedException();
			}
		}
	}
}
