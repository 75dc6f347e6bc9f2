/*
 * Decides the drop effect when one folder is dragged over another: Move by default, Copy while
 * Ctrl is held, and None when the source path adds nothing beyond the target path.
 */
using GongSolutions.Wpf.DragDrop;

using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    [Export(typeof(IDragOverPolicyProvider))]
    [DragOverPolicyMetadata(typeof(FolderViewModel), typeof(FolderViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DragFolderOverFolderPolicy : IDragOverPolicyProvider
    {
        public override string ToString()
        {
            return "Drag/Policy Folder -> Folder";
        }
        public void Execute(IDropInfo dropInfo, object targetItem)
        {
            var source = (FolderViewModel)dropInfo.Data;
            var target = (FolderViewModel)targetItem;

            var targetPath = target.Subject.Path;
            var sourcePath = source.Subject.Path;
            // Except is a set difference over the path elements, so if every element of the source
            // path also occurs in the target path the result is empty; dragging a folder onto
            // itself is one such case, and the drop is refused.
            var newPath = sourcePath.Except(targetPath);
            if(!newPath.Any())
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            dropInfo.Effects = dropInfo.KeyStates.HasFlag(DragDropKeyStates.ControlKey) ? 
                DragDropEffects.Copy : 
                DragDropEffects.Move;
        }
    }
}
