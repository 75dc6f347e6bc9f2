/*
 * Tags a logical map as a channel's optional XMax limiter group, which OutputDspModelFactory picks
 * out by type.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    [Serializable]
    [DebuggerDisplay("XMax Limiter Logical Map - Index: {Index,nq}, Member count: {Items.Count,nq}")]
    public sealed class XmaxLimiterItemsLogicalMap : LogicalMapBase
    {
    }
}
