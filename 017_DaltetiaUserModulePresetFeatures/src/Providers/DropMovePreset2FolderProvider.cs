/*
 * Moves a dragged preset into a folder of the same user library, renaming it when needed. The drop
 * data is unwrapped to the preset view model and both root providers are compared. A match leads
 * to MoveTo with a name derived from the folder's preset names; a mismatch throws
 * NotSupportedException.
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
	[DropPayloadAgentProviderMetadata(typeof(PresetInfoViewModel), typeof(FolderViewModel), DragDropEffects.Move)]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DropMovePreset2FolderProvider : IDropPayloadAgentProvider
	{
		/// <summary>
		/// Held as a factory so that each drop gets its own naming strategy instance.
		/// </summary>
		private readonly ExportFactory<ObjectNamingStrategyProvider> _namingProviderFactory;
		
		[ImportingConstructor]
		public DropMovePreset2FolderProvider(ExportFactory<ObjectNamingStrategyProvider> namingProviderFactory)
		{
			_namingProviderFactory = namingProviderFactory;
		}
		
		public override string ToString()
		{
			return SourceCodeResources.DropMovePreset2Folder;
		}

		public void Apply(IDropInfo dropInfo, object targetItem)
		{
			var payload = (PresetDragDropDataObject)dropInfo.Data;
			var presetInfoModel = (PresetInfoViewModel)payload.SourceItem;
			var folderModel = (FolderViewModel)targetItem;
			// Both roots must be user libraries; any other provider type throws
			// InvalidCastException.
			IUserDriveModulePresetLibraryProvider fromDb = (IUserDriveModulePresetLibraryProvider)presetInfoModel.Subject.Root.Provider;
			IUserDriveModulePresetLibraryProvider toDb = (IUserDriveModulePresetLibraryProvider)folderModel.Subject.Root.Provider;
			if (fromDb == toDb)
			{
				using (ExportLifetimeContext<ObjectNamingStrategyProvider> namingProvider = _namingProviderFactory.CreateExport())
				{
					var name = namingProvider.Value.NextName(folderModel.Subject.SubItems.OfType<DriveModulePresetInfo>().Select(p=>p.Name), presetInfoModel.Subject.Name);
					// The name is computed before the move, so the preset is checked against the
					// folder's current contents.
					presetInfoModel.Subject.MoveTo(folderModel.Subject, name);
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
