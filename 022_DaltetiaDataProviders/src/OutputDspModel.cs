/*
 * Holds one output DSP channel: its key, parent layout, routing selections, general and limiter
 * entities, equalizer groups, crossover filter lists and bridge configuration. All setters are
 * internal, so values can only be assigned within this assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    /// <summary>
    /// In the debugger it shows the channel number, the input DSP its route points to, and its key.
    /// </summary>
    [DebuggerDisplay("Output DSP {ChannelNo}, Routed to Input DSP {Route.Value} (Key: {Id.ToString()})")]
    internal sealed class OutputDspModel : IOutputDspModel
    {
        public Guid Id { get; internal set; }
        public IDeviceModelLayout Parent { get; internal set; }
        public RouteSource Route { get; internal set; }
        public RouteDanteSource DanteRoute { get; internal set; }
        public RouteSocketSelect RouteSocket { get; internal set; }
        public int ChannelNo { get; internal set; }
        public IReadOnlyList<EntityBase> Values { get; internal set; }
        public IReadOnlyList<EntityBase> LimiterValues { get; internal set; }
        public IReadOnlyList<EntityGroupBase> EqCurveParameters { get; internal set; }
        public IReadOnlyList<ISupportedFilter> XOverHighPassFilters { get; internal set; }
        public IReadOnlyList<ISupportedFilter> XOverLowPassFilters { get; internal set; }
        public IBridgeConfiguration BridgeConfiguration { get; internal set; }
        public IReadOnlyList<EntityBase> VxLimiterValues { get; internal set; }
        public IReadOnlyList<EntityBase> XmaxLimiterValues { get; internal set; }
        public IReadOnlyList<EntityBase> TMaxLimiterValues { get; internal set; }
        /// <summary>
        /// Typed as object, so callers must cast it to use the device.
        /// </summary>
        public object Device { get; internal set; }
    }
}
