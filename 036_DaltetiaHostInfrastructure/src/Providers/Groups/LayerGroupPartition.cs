/*
 * Plain holders that tie the entities picked from one layer layout to the channel and layer they
 * came from. LayerGroupPartition holds gain, delay and mute, plus one high-shelf partition and
 * lists of bell and low-shelf partitions, each band in its own partition object. All of them share
 * GroupPartitionBase, which keeps the source channel and layer. GroupPartitionProvider sets their
 * properties through the internal setters.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure.Providers.Groups
{
    /// <summary>
    /// The debugger display reads Gain, DelayTime and Mute and their Value, so it shows nothing
    /// useful until they are set.
    /// </summary>
    [DebuggerDisplay("Partition {Name,nq} {Gain.Value}dB, {DelayTime.Value}ms  Muted:{Mute.Value}")]
    public sealed class LayerGroupPartition
        :GroupPartitionBase
    {
        public InputGain Gain { get; internal set; }
        public InputDelayTime DelayTime { get; internal set; }
        public InputMute Mute { get; internal set; }
        public HighShelfPartition HighShelf { get; internal set; }
        public List<BellPartition> Bells { get; internal set; }
        public List<LowShelfPartition> LowShelfs { get; internal set; }

        public LayerGroupPartition(IInputChannel channel, ILayerModelLayout layer)
            :base(channel, layer)
        {
        }
    }

    /// <summary>
    /// Channel and layer are fixed at construction, while Name is set by the caller afterwards.
    /// </summary>
    public abstract class GroupPartitionBase
    {
        public string Name { get; set; }
        
        /// <summary>
        /// Internal, so only this assembly can get from a partition back to its source layer and
        /// channel.
        /// </summary>
        internal ILayerModelLayout SourceLayer { get; }
        internal IInputChannel Channel { get; }

        protected GroupPartitionBase(IInputChannel channel, ILayerModelLayout layer)
        {
            Channel = channel;
            SourceLayer = layer;
        }
    }

    public sealed class HighShelfPartition
        :GroupPartitionBase
    {
        public EqHighShelfFirGainInput Gain { get; internal set; }
        public EqHighShelfFirFrequencyInput Frequency { get; internal set; }

        public HighShelfPartition(IInputChannel channel, ILayerModelLayout layer)
            : base(channel, layer)
        {
        }
    }

    public sealed class BellPartition
        : GroupPartitionBase
    {
        public BellGainInput Gain { get; internal set; }
        public BellFrequencyInput Frequency { get; internal set; }
        public BellWidthInput Width { get; internal set; }
        /// <summary>
        /// Copied from the EQ parameter's Index. It is the band number, not the position in the
        /// Bells list.
        /// </summary>
        public int Index { get; internal set; }

        public BellPartition(IInputChannel channel, ILayerModelLayout layer)
            :base(channel, layer)
        {
        }
    }

    public sealed class LowShelfPartition
        :GroupPartitionBase
    {
        public int Index { get; internal set; }
        public EqLowShelfGainInput Gain { get; internal set; }
        public EqLowShelfFrequencyInput Frequency { get; internal set; }
        public EqLowShelfSlopeInput Slope { get; internal set; }

        public LowShelfPartition(IInputChannel channel, ILayerModelLayout layer)
            :base(channel, layer)
        {
        }
    }
}
