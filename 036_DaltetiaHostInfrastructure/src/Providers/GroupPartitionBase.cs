/*
 * Base for partitions of a layer layout: binds the input channel and source layout given at
 * construction, and carries a settable name.
 */
using Daltetia.Data;
using Daltetia.IO;


namespace Daltetia.Host.Infrastructure.Providers
{
    public abstract class GroupPartitionBase
    {
        public string Name { get; set; }

        internal ILayerModelLayout SourceLayer { get; }

        internal IInputChannel Channel { get; }



        protected GroupPartitionBase(IInputChannel channel, ILayerModelLayout layer)
        {
            this.Channel = channel;
            this.SourceLayer = layer;
        }

    }

}
