/*
 * Registers a copy handler for dropping a drive-module payload on a folder, and forwards the drop
 * to the inherited Apply overload with the target's Subject.
 */
using System.ComponentModel.Composition;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.Resources;
using Daltetia.UserModulePreset.Features.Module.ViewModel;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
	[Export(typeof(IDropPayloadAgentProvider))]
	[DropPayloadAgentProviderMetadata(typeof(DriveModuleDragDropPayload), typeof(FolderViewModel), DragDropEffects.Copy)]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class DropCopyDriveModule2FolderProvider : CopyDriveModule2FolderLevelProvider, IDropPayloadAgentProvider
	{
		public override string ToString()
		{
			return SourceCodeResources.DropDriveModuleCopyToFolder;
		}

		public void Apply(IDropInfo dropInfo, object targetItem)
		{
			// A payload of any other type makes this cast throw InvalidCastException.
			DriveModuleDragDropPayload payload = (DriveModuleDragDropPayload)dropInfo.Data;
			// Accepts a folder or a folder-level view model; any other target is ignored.
			if (targetItem is FolderViewModel folderModel)
			{
				Apply(payload, folderModel.Subject);
				return;
			}
			if (targetItem is FolderLevelViewModel folderLevelModel)
			{
				Apply(payload, folderLevelModel.Subject);
			}
		}
	}
}
