/*
 * Serializable logical map for bell EQ curve parameters that adds only its own type and debugger
 * display to LogicalMapBase.
 */
using System;
using System.Diagnostics;


namespace Daltetia.Data.Providers
{
    [Serializable]
    [DebuggerDisplay("Bell Logical Map - Index: {Index}, Member count: {Items.Count}")]
    public sealed class BellEqCurveParamsLogicalMap : LogicalMapBase
    {
    }
}
