namespace Daltetia.Data.Providers
{
    using System;
    using System.Diagnostics;


    /// <summary>
    /// Represents a relationship between an input high pass logical map and its items
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Input High Logical Map - Pass Index: {Index}, Member count: {Items.Count}")]
    public sealed class InputHighPassFilterEqCurveParamsLogicalMap : LogicalMapBase
    {

    }
}
