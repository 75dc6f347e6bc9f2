/*
 * Decides the drop effect when a preset is dragged over a folder level. A read-only target library
 * refuses the drop, and a target that is the preset's own parent gets Copy. Any other target gets
 * Copy when Ctrl is held and Move without it.
 */
using GongSolutions.Wpf.DragDrop;

using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

using System.ComponentModel.Composition;
using System.Windows;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    [Export(typeof(IDragOverPolicyProvider))]
    [DragOverPolicyMetadata(typeof(PresetInfoViewModel), typeof(FolderLevelViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DragPresetOverFolderLevelPolicy : IDragOverPolicyProvider
    {
        public override string ToString()
        {
            return "Drag/Policy  Preset -> Folder";
        }

        public void Execute(IDropInfo dropInfo, object targetItem)
        {
            var data = (PresetDragDropDataObject)dropInfo.Data;
            var source = (PresetInfoViewModel)data.SourceItem;
            var target = (FolderLevelViewModel)targetItem;

            // A provider that does not implement IPresetLibraryReadOnly is treated as writable.
            var targetProviderReadonly = target.Subject.Root.Provider as IPresetLibraryReadOnly;
            if(targetProviderReadonly != null && targetProviderReadonly.IsReadOnly)
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            // Reference equality with the source's parent means a drop back onto the preset's own
            // folder level; there Copy is offered whatever keys are held.
            if(ReferenceEquals(target.Subject, source.Subject.Parent))
            {
                dropInfo.Effects = DragDropEffects.Copy;
                return;
            }

            dropInfo.Effects = dropInfo.KeyStates.HasFlag(DragDropKeyStates.ControlKey) ?
                DragDropEffects.Copy :
                DragDropEffects.Move;
        }
    }
}
