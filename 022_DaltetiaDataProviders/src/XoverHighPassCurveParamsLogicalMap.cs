/*
 * Tags a logical map as a crossover high-pass curve, which OutputDspModelFactory picks out by
 * type.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    [Serializable]
    [DebuggerDisplay("XOver high pass Logical Map - Index: {Index}, Member count: {Items.Count}")]
    public sealed class XoverHighPassCurveParamsLogicalMap : LogicalMapBase
    {
    }
}
