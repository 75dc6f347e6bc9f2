/*
 * Copies a dragged preset into a folder, either inside one library or from another library. The
 * drop entry point unpacks the view models and calls the value-based Apply overload. When the
 * source and destination providers are the same object, that overload duplicates the preset by id.
 * Otherwise it loads the preset through LoadPreset and writes it with CopyPresetToFolder. Each
 * naming step creates its own naming strategy from the factory and disposes it afterwards, and
 * Complete is not raised when the preset cannot be loaded.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.Resources;
using Daltetia.UserModulePreset.Features.Module.ViewModel;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
	[Export(typeof(IDropPayloadAgentProvider))]
	[Export(typeof(CopyPresetToFolderDropProvider))]
	[DropPayloadAgentProviderMetadata(typeof(PresetInfoViewModel), typeof(FolderViewModel), DragDropEffects.Copy)]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class CopyPresetToFolderDropProvider : IDropPayloadAgentProvider
	{
		/// <summary>
		/// Kept as a factory so that each copy gets its own naming strategy, which is released when
		/// its lifetime context is disposed.
		/// </summary>
		private readonly ExportFactory<ObjectNamingStrategyProvider> _factory;
		
		[ImportingConstructor]
		public CopyPresetToFolderDropProvider(ExportFactory<ObjectNamingStrategyProvider> factory)
		{
			_factory = factory;
		}
		
		public override string ToString()
		{
			return SourceCodeResources.DropMovePreset2FolderLevel;
		}

		public void Apply(IDropInfo dropInfo, object targetItem)
		{
			var payload = (PresetDragDropDataObject)dropInfo.Data;
			var presetInfoModel = (PresetInfoViewModel)payload.SourceItem;
			var folderModel = (FolderViewModel)targetItem;
			// Passes -1 as the slot, so CopyPresetToFolder chooses the slot itself.
			Apply(presetInfoModel.Name, 
				presetInfoModel.Subject.Id, presetInfoModel.ChannelCount, 
				(IDriveModulePresetLibraryAmendable)presetInfoModel.Subject.Root.Provider, 
				folderModel.Subject, -1);
		}

		public void Apply(string name, int presetId, int outputCount, 
			IDriveModulePresetLibraryAmendable sourceProvider, 
			Folder destination, int slotNumber)
		{
			IUserDriveModulePresetLibraryProvider toDb = (IUserDriveModulePresetLibraryProvider)destination.Root.Provider;
			// Reference comparison: the same provider object means the copy stays in one library,
			// using the id-based CopyPreset and slot 0.
			if (sourceProvider == toDb)
			{
				using (ExportLifetimeContext<ObjectNamingStrategyProvider> namingProvider = _factory.CreateExport())
				{
					var suggestedName = namingProvider.Value.NextName(destination.SubItems.OfType<DriveModulePresetInfo>().Select(p=>p.Name), name);
					int locationInLibrary = sourceProvider.CopyPreset(presetId);
					destination.AddPreset(suggestedName, outputCount, locationInLibrary, 0);
				}
				Complete?.Invoke(this, null);
				return;
			}

			// A source that is neither a user nor a master library gives null, and the method
			// returns without raising Complete.
			IDriveModuleLibraryPreset preset = LoadPreset(presetId, sourceProvider as IDriveModulePresetLibraryConnection);
			if (preset == null)
				return;
			CopyPresetToFolder(destination, name, preset, toDb as IDriveModulePresetLibraryAmendable, slotNumber);

			Complete?.Invoke(this, null);
		}

		public IDriveModuleLibraryPreset LoadPreset(int presetId, IDriveModulePresetLibraryConnection srcDb)
		{
			IDriveModuleLibraryPreset preset = null;
			if (srcDb is IUserDriveModulePresetLibraryProvider userLibProvider)
				preset = userLibProvider.FetchById(presetId);
			else if (srcDb is IMasterDriveModulePresetLibraryProvider masterLibProvider)
				preset = masterLibProvider.FetchById(presetId);

			return preset;
		}

		public void CopyPresetToFolder(Folder targetFolder, string presetName, IDriveModuleLibraryPreset srcPreset, IDriveModulePresetLibraryAmendable amendableLibrary, int slotNumber = -1)
		{

			int srcSlotNumber = slotNumber;
			// A slot that is not positive means automatic placement; a positive slot is kept and
			// later handled as a replacement.
			if (srcSlotNumber <= 0)
			{
				// Figure out where the preset should be slotted
				var lastHit = targetFolder.SubItems.OfType<DriveModulePresetInfo>().OrderBy(d=>d.SlotNumber).Select((pi, i) => new { PresetInfo = pi, index = i })
					.Where(d=>d.PresetInfo.SlotNumber == d.index+1).LastOrDefault();

				// Takes the slot after the unbroken run that starts at 1: slots 1,2,3,5 give 4,
				// while slots 2,3 or an empty folder leave lastHit null and give 1.
				srcSlotNumber = lastHit?.PresetInfo.SlotNumber +1 ?? 1;
			}
			int locationInLibrary = amendableLibrary.CopyPreset(srcPreset, srcSlotNumber);
			using (ExportLifetimeContext<ObjectNamingStrategyProvider> namingProvider = _factory.CreateExport())
			{
				var name = namingProvider.Value.NextName(targetFolder.SubItems.OfType<DriveModulePresetInfo>().Select(p=>p.Name), presetName);
				// True only for an explicit positive slot; the existing entry is replaced under
				// presetName rather than the generated name, then committed.
				if (srcSlotNumber == slotNumber)
				{
					targetFolder.ReplacePresetNoCommit(presetName, srcPreset.OutputChannels.Count, locationInLibrary, slotNumber, DateTime.Now);
					targetFolder.Commit();
				}
				else
					targetFolder.AddPreset(name, srcPreset.OutputChannels.Count, locationInLibrary, srcSlotNumber);
			}
		}

		public event EventHandler? Complete;
	}
}
