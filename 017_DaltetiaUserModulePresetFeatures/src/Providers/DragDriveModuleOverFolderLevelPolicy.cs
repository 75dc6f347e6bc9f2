/*
 * Drag-over policy registered for a drive module payload over a folder level view model. It sets
 * Copy for every such drag, whatever keys are held, with no read-only or target checks.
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
    [DragOverPolicyMetadata(typeof(DriveModuleDragDropPayload), typeof(FolderLevelViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DragDriveModuleOverFolderLevelPolicy : IDragOverPolicyProvider
    {
        public override string ToString()
        {
            return "Drag/Policy Drive Module -> Folder";
        }
        public void Execute(IDropInfo dropInfo, object targetItem)
        {
            // targetItem is not inspected, so every folder level accepts the module.
            dropInfo.Effects = DragDropEffects.Copy;
        }
    }
}
