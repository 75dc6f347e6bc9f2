/*
 * Groups a device, an input channel, a layer layout, sync info, a group partition and a
 * parameterless action into one record; only Device and Channel can be set outside the assembly.
 */
using Daltetia.Data;
using Daltetia.IO;
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    class ChannelLayerSyncRequestQueueItem
    {
        public IDevice Device { get; set; }

        public IInputChannel Channel { get; set; }

        public ILayerModelLayout LayerModel { get; internal set; }

        public ILayerSyncInfo SyncItems { get; internal set; }

        public Action PostAction { get; internal set; }

        public LayerGroupPartition GroupPartition { get; internal set; }
    }
}
