/*
 * Tags a logical map as a crossover low-pass curve, which OutputDspModelFactory picks out by type.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    [Serializable]
    [DebuggerDisplay("XOver low pass Logical Map - Index: {Index}, Member count: {Items.Count}")]
    public sealed class XoverLowPassCurveParamsLogicalMap : LogicalMapBase
    {
    }
}
