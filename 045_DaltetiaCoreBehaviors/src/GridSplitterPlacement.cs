/*
 * Names three placement states for a grid splitter: between, maximized or minimized.
 */
namespace Daltetia.Core.Behaviors
{
    public enum GridSplitterPlacement
    {
        Between,
        Maximized,
        Minimized
    }
}
