namespace Daltetia.Data.Providers
{
    using System;
    using System.Diagnostics;


    /// <summary>
    /// Models the relationship between an high shelf equalisation curve and its associated members
    /// </summary>
    [Serializable]
    [DebuggerDisplay("High shelf Logical Map - Index: {Index,nq}, Member count: {Items.Count,nq}")]
    public sealed class HighShelfEqCurveParamsLogicalMap : LogicalMapBase
    {

    }
}
