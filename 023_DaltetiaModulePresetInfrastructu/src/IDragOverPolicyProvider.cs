/*
 * Acts on a drag-over's drop info for a given target item.
 */
using GongSolutions.Wpf.DragDrop;

namespace Daltetia.ModulePreset.Infrastructure
{
    public interface IDragOverPolicyProvider
    {
        void Execute(IDropInfo dropInfo, object targetItem);
    }
}
