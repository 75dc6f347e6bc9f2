/*
 * Applies a drop to a target item and signals when it finishes through the Complete event.
 */
using GongSolutions.Wpf.DragDrop;
using System;

namespace Daltetia.ModulePreset.Infrastructure
{
    public interface IDropPayloadAgentProvider
    {
        event EventHandler Complete;
        void Apply(IDropInfo dropInfo, object targetItem);
    }
}
