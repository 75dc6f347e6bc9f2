/*
 * Holds one physical input channel's number, its parsed entity values and an untyped device
 * reference, all settable only within this assembly.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    [DebuggerDisplay("Phyical Input Channel model: {ChannelNo} ({Values.Count} items)")]
    internal sealed class PhysicalInputChannelModel : IPhysicalInputChannelModel
    {
        public int ChannelNo { get; internal set; }
        public IReadOnlyList<EntityBase> Values { get; internal set; }
        public object Device { get; internal set; }
    }
}
