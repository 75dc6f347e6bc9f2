/*
 * Drag-over policy for a drive module payload over a folder view model. Like the folder-level
 * policy, it sets Copy for every such drag, ignoring both modifier keys and the target's state.
 */
using GongSolutions.Wpf.DragDrop;

using Daltetia.Host.Infrastructure;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

using System.ComponentModel.Composition;
using System.Windows;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    [Export(typeof(IDragOverPolicyProvider))]
    [DragOverPolicyMetadata(typeof(DriveModuleDragDropPayload), typeof(FolderViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DragDriveModuleOverFolderPolicy : IDragOverPolicyProvider
    {
        public override string ToString()
        {
            return "Drag/Policy Drive Module -> Folder";
        }
        public void Execute(IDropInfo dropInfo, object targetItem)
        {
            dropInfo.Effects = DragDropEffects.Copy;
        }
    }
}
