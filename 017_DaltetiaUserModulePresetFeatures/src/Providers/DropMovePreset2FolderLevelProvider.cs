/*
 * Moves a dragged preset into a folder level within one user library. The source preset and the
 * target folder level must share the same root provider object; otherwise NotSupportedException is
 * thrown. The new name is derived from the preset names already in the target and applied by
 * MoveTo.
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
	[DropPayloadAgentProviderMetadata(typeof(PresetInfoViewModel), typeof(FolderLevelViewModel), DragDropEffects.Move)]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DropMovePreset2FolderLevelProvider : IDropPayloadAgentProvider
	{
		private readonly ExportFactory<ObjectNamingStrategyProvider> _factory;
		
		[ImportingConstructor]
		public DropMovePreset2FolderLevelProvider(ExportFactory<ObjectNamingStrategyProvider> factory)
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
			var folderLevelModel = (FolderLevelViewModel)targetItem;
			// Both casts require user libraries, so a preset from a master library fails with
			// InvalidCastException before the libraries are compared.
			IUserDriveModulePresetLibraryProvider fromDb = (IUserDriveModulePresetLibraryProvider)presetInfoModel.Subject.Root.Provider;
			IUserDriveModulePresetLibraryProvider toDb = (IUserDriveModulePresetLibraryProvider)folderLevelModel.Subject.Root.Provider;
			if (fromDb == toDb)
			{
				// A new naming strategy for each drop; disposing the lifetime context releases it
				// after the name is computed and the move is done.
				using (ExportLifetimeContext<ObjectNamingStrategyProvider> namingProvider = _factory.CreateExport())
				{
					var name = namingProvider.Value.NextName(folderLevelModel.Subject.SubItems.OfType<DriveModulePresetInfo>().Select(p=>p.Name), presetInfoModel.Subject.Name);
					presetInfoModel.Subject.MoveTo(folderLevelModel.Subject, name);
				}
				// Complete fires only on the success path; the exception path leaves it unraised.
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
