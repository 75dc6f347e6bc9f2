namespace Daltetia.Data.Providers
{
    using System;
    using System.Diagnostics;


    /// <summary>
    /// Relates output FIR eq param curves with its members
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Output FIR Logical Map -Index: {Index}, Member count: {Items.Count}")]
    public sealed class OutputFirEqCurveParamsLogicalMap : LogicalMapBase
    {

    }
}
