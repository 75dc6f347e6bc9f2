/*
 * Selection modes: one item at a time, several items picked individually, or a range set by its
 * first and last item.
 */
namespace Daltetia.Host.Infrastructure;

using System.ComponentModel;

public enum ItemPickMode
{
    [Description("Items are picked one at a time")]
    SinglePick = 0,

    [Description("Multiple items can picked individually")]
    MultiPick = 1,

    [Description("Multiple items can in a range, by picking the first and last item only")]
    RangePick = 2,
}
