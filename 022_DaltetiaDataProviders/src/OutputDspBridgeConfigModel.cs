/*
 * Describes whether an output channel is bridged with a partner channel, and holds the entities
 * behind that setting.
 */
using System.Collections.Generic;

namespace Daltetia.Data.Providers
{
    /// <summary>
    /// PartnerChannel is read only when the bridge is enabled.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{IsEnabled ? \" Partnered with channel # \" + PartnerChannel.ChannelNo : \"No Partner\"}")]
    internal sealed class OutputDspBridgeConfigModel : IBridgeConfiguration
    {
        public bool IsEnabled { get; internal set; }
        public IOutputDspModel PartnerChannel { get; internal set; }
        public IReadOnlyList<EntityBase> Values { get; internal set; }
    }
}
