/*
 * Names the mouse interaction a view is in, such as dragging, panning, zooming or marquee
 * selection.
 */
namespace Daltetia.TuneDriveModules.Explorer.Module.Views
{
    public enum MouseHandlingMode
    {
        None,
        DraggingItems,
        Panning,
        Zooming,
        DragZooming,
        MarqueeSelecting
    }
}
