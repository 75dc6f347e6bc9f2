/*
 * A plain data holder that bundles a device, input channel, layer model, sync info, follow-up
 * action and group partition, with no logic or validation.
 */
using System;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers.Groups;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers
{
    internal class ChannelLayerSyncRequestQueueItem
    {
        public IDevice Device { get; set; }
        public IInputChannel Channel { get; set; }
        /// <summary>
        /// From here down, the setters are internal, so only this assembly can assign these
        /// properties.
        /// </summary>
        public ILayerModelLayout LayerModel { get; internal set; }
        public ILayerSyncInfo SyncItems { get; internal set; }
        public Action PostAction { get; internal set; }
        public LayerGroupPartition GroupPartition { get; internal set; }
    }
}
