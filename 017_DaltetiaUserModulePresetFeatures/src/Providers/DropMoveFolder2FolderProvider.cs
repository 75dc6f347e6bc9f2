/*
 * Moves a folder into another folder of the same user library, under a name that may be adjusted.
 * Both root providers must be the same object; otherwise NotSupportedException is thrown and
 * Complete is not raised. The naming strategy is created for each drop and disposed once MoveTo
 * returns.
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
	[DropPayloadAgentProviderMetadata(typeof(FolderViewModel), typeof(FolderViewModel), DragDropEffects.Move)]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DropMoveFolder2FolderProvider : IDropPayloadAgentProvider
	{
		private readonly ExportFactory<ObjectNamingStrategyProvider> _factory;
		
		[ImportingConstructor]
		public DropMoveFolder2FolderProvider(ExportFactory<ObjectNamingStrategyProvider> factory)
		{
			_factory = factory;
		}
		
		public override string ToString()
		{
			return SourceCodeResources.DropMoveFolder2Folder;
		}

		public void Apply(IDropInfo dropInfo, object targetItem)
		{
			// Here the drag data is the folder view model itself, not a wrapper payload as in the
			// preset providers.
			var sourceItemModel = (FolderViewModel)dropInfo.Data;
			var destinationModel = (FolderViewModel)targetItem;
			IUserDriveModulePresetLibraryProvider fromDb = (IUserDriveModulePresetLibraryProvider)sourceItemModel.Subject.Root.Provider;
			IUserDriveModulePresetLibraryProvider toDb = (IUserDriveModulePresetLibraryProvider)destinationModel.Subject.Root.Provider;
			if (fromDb == toDb) // Database path should be identical, while folders are different
			{
				using (ExportLifetimeContext<ObjectNamingStrategyProvider> namingProvider = _factory.CreateExport())
				{
					// Only the destination's preset entries are passed as existing names, so
					// subfolder names take no part in the collision check.
					var name = namingProvider.Value.NextName(destinationModel.Subject.SubItems.OfType<DriveModulePresetInfo>().Select(p=>p.Name), sourceItemModel.Subject.Name);
					sourceItemModel.Subject.MoveTo(destinationModel.Subject, name);
				}
				// Raised with null event args after the move.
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
