/*
 * Names two shapes, circle and square, for a drag handle.
 */
namespace Daltetia.Tune.Charting
{
    public enum DragHandleShape
    {
        Circle,
        Square
    }
}
