/*
 * Copies a dragged preset into a folder level of the same user library. Dropping onto the preset's
 * current parent finishes at once without copying. A drop between different libraries throws
 * NotSupportedException. Within one library, the library duplicates the preset by id, and the
 * folder level receives it under a name derived from the preset names already there.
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
	[DropPayloadAgentProviderMetadata(typeof(PresetInfoViewModel), typeof(FolderLevelViewModel), DragDropEffects.Copy)]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DropCopyPreset2FolderLevelProvider : IDropPayloadAgentProvider
	{
		private readonly ExportFactory<ObjectNamingStrategyProvider> _factory;
		
		[ImportingConstructor]
		public DropCopyPreset2FolderLevelProvider(ExportFactory<ObjectNamingStrategyProvider> factory)
		{
			_factory = factory;
		}
		
		public override string ToString()
		{
			return SourceCodeResources.DropPresetCopy2FolderLevel;
		}

		public void Apply(IDropInfo dropInfo, object targetItem)
		{
			var payload = (PresetDragDropDataObject)dropInfo.Data;
			var presetInfoModel = (PresetInfoViewModel)payload.SourceItem;
			var folderLevelModel = (FolderLevelViewModel)targetItem;

			// Complete is still raised here, so the caller treats the drop as finished.
			if (presetInfoModel.Subject.Parent == folderLevelModel.Subject)
			{
				// Parent is not changed, no more commands needed
				Complete?.Invoke(this, null);
				return;
			}
			var srcDb = (IDriveModulePresetLibraryAmendable)presetInfoModel.Subject.Root.Provider;
			var toDb = (IUserDriveModulePresetLibraryProvider)folderLevelModel.Subject.Root.Provider;
			// Both providers must be the same object; either cast throws InvalidCastException
			// first if a root provider has another type.
			if (srcDb == toDb)
			{
				using (ExportLifetimeContext<ObjectNamingStrategyProvider> namingProvider = _factory.CreateExport())
				{
					var name = namingProvider.Value.NextName(folderLevelModel.Subject.SubItems.OfType<DriveModulePresetInfo>().Select(p=>p.Name), presetInfoModel.Subject.Name);
					int newPresetId = srcDb.CopyPreset(presetInfoModel.Subject.Id);
					// The new entry is linked to the id returned by CopyPreset, not to the source
					// id.
					folderLevelModel.Subject.AddPreset(name, presetInfoModel.Subject.OutputCount, newPresetId, 0);
				}
				Complete?.Invoke(this, null);
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		public event EventHandler? Complete;
	}
}
