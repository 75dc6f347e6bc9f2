/*
 * Enum of three item-picking modes with explicit values 0 to 2, each described by a Description
 * attribute: single picks, multiple individual picks, or a range picked by its first and last
 * item.
 */
using System.ComponentModel;

namespace Daltetia.Host.Infrastructure;

public enum ItemPickMode {
    [Description("Items are picked one at a time")]
    SinglePick = 0,
    [Description("Multiple items can picked individually")]
    MultiPick = 1,
    [Description("Multiple items can in a range, by picking the first and last item only")]
    RangePick = 2,
}
