/*
 * Lists three ways of choosing a quantized value relative to a search value; explicit numbers fix
 * each member's integer.
 */
using System.ComponentModel;

namespace Daltetia.Data
{
    public enum FindNearestQuantisedValuePolicy
    {
        [Description("Find first quantized value greater than the search value")]
        EqualOrJustAbove = 0,

        [Description("Find first quantized value less than the search value")]
        EqualOrJustBelow = 1,

        [Description("Find quantized closest to the search value")]
        EqualOrClosest = 2
    }
}
