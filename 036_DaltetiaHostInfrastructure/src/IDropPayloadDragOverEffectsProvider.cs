/*
 * Contract that applies drag-over effects to a GongSolutions drop info.
 */
using System.Windows;
using GongSolutions.Wpf.DragDrop;

namespace Daltetia.Host.Infrastructure
{
    public interface IDropPayloadDragOverEffectsProvider {
        void Apply(IDropInfo info);
    }
}
