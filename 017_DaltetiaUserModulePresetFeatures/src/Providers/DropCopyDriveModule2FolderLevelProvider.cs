/*
 * Drop handler for a drive module released onto a folder level with the Copy effect; it unwraps
 * the payload and the target folder and delegates to the inherited Apply.
 */
using GongSolutions.Wpf.DragDrop;

using Daltetia.Host.Infrastructure;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

using System.ComponentModel.Composition;
using System.Windows;
using Daltetia.UserModulePreset.Features.Module.Resources;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    [Export(typeof(IDropPayloadAgentProvider))]
    [DropPayloadAgentProviderMetadata(typeof(DriveModuleDragDropPayload), typeof(FolderLevelViewModel), DragDropEffects.Copy)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DropCopyDriveModule2FolderLevelProvider : CopyDriveModule2FolderLevelProvider, IDropPayloadAgentProvider
    {
        public override string ToString() => SourceCodeResources.DropDriveModuleCopy2FolderLevel;
        public void Apply(IDropInfo dropInfo, object targetItem)
        {
            // Both casts are direct, so an unexpected data or target type raises
            // InvalidCastException before anything is stored.
            var source = (DriveModuleDragDropPayload)dropInfo.Data;
            var destination = (FolderLevelViewModel)targetItem;
            Apply(source, destination.Subject);
        }
    }
}
