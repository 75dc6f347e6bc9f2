/*
 * Tags a logical map as a channel's Vx limiter group, picked out by type.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    [Serializable]
    [DebuggerDisplay("Vx Limiter Logical Map - Index: {Index,nq}, Member count: {Items.Count,nq}")]
    public sealed class VxLimiterItemsLogicalMap : LogicalMapBase
    {
    }
}
