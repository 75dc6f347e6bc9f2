/*
 * Contract applying drag-over effects to a GongSolutions drop info.
 */
namespace Daltetia.Host.Infrastructure;

using GongSolutions.Wpf.DragDrop;

public interface IDropPayloadDragOverEffectsProvider
{
    void Apply(IDropInfo info);
}
