/*
 * Decides the drop effect when a preset is dragged over a folder. Read-only libraries, the
 * preset's own parent folder and device folders refuse the drop; anywhere else, Ctrl gives Copy
 * and no modifier gives Move.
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
    [DragOverPolicyMetadata(typeof(PresetInfoViewModel), typeof(FolderViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DragPresetOverFolderPolicy : IDragOverPolicyProvider
    {
        public override string ToString()
        {
            return "Drag over/Policy Preset -> Folder Drag";
        }

        public void Execute(IDropInfo dropInfo, object targetItem)
        {
            var data = (PresetDragDropDataObject)dropInfo.Data;
            var source = (PresetInfoViewModel)data.SourceItem;
            var target = (FolderViewModel)targetItem;

            // Providers that do not implement IPresetLibraryReadOnly count as writable.
            var targetProviderReadonly = target.Subject.Root.Provider as IPresetLibraryReadOnly;
            if (targetProviderReadonly != null && targetProviderReadonly.IsReadOnly)
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            // Unlike the folder-level policy, a drop back on the parent is refused here rather
            // than turned into a Copy, and device folders never accept a preset.
            if (ReferenceEquals(target.Subject, source.Subject.Parent) || target.IsDeviceFolder)
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            dropInfo.Effects = dropInfo.KeyStates.HasFlag(DragDropKeyStates.ControlKey) ? DragDropEffects.Copy : DragDropEffects.Move;
        }
    }
}
