namespace Daltetia.Data.Providers
{
    using System;
    using System.Diagnostics;


    /// <summary>
    /// Models the relationship between an Fir highshelf equalisation curve and its associated members
    /// </summary>
    [Serializable]
    [DebuggerDisplay("FIR High shelf Logical Map - Index: {Index,nq}, Member count: {Items.Count,nq}")]
    public sealed class FirHighShelfEqCurveParamsLogicalMap : LogicalMapBase
    {

    }
}
