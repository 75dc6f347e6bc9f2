/*
 * Holds one input DSP channel as filled in by InputDspModelFactory: its names, numbers, entities,
 * equalizer groups, high-pass filters, preset and stereo link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    [DebuggerDisplay("Input DSP {ChannelNo,nq}  (Key: {Id,nq})")]
    internal sealed class InputDspModel : IInputChannel, IInputDspModel
    {
        public string LogicalName { get; internal set; }
        /// <summary>
        /// The factory assigns a fresh Guid to each channel it builds.
        /// </summary>
        public Guid Id { get; internal set; }
        public int ChannelNo { get; internal set; }
        public int DeviceChannelNo { get; internal set; }
        public IReadOnlyList<EntityBase> Values { get; internal set; }
        public IReadOnlyList<EntityGroupBase> EqCurveParameters { get; internal set; }
        public IReadOnlyList<ISupportedFilter> HighPassFilters { get; internal set; }
        public PresetNumber PresetNumber { get; internal set; }
        /// <summary>
        /// Its setter is public, unlike the internal setters of the other properties.
        /// </summary>
        public StereoLink StereoLink { get; set; }
        public object Device { get; internal set; }
    }
}
