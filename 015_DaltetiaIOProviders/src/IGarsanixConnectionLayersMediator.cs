/*
 * Declares a mediator whose layout layers are attached and removed, which starts on an endpoint
 * and stops, takes a traffic journal, and yields inbound bindings per layer and channel.
 */
namespace Daltetia.IO.Providers
{
    using System.Collections.Generic;
    using Daltetia.Data;
    using Daltetia.Dbug;

    internal interface IGarsanixConnectionLayersMediator
    {
        void Attach(ILayerModelLayout layer);

        void Dispose();

        List<IInboundScalarBinding> FetchInboundBindings(int layerNumber, int channelNumber);

        void Remove(ILayerModelLayout layer);

        void Start(IGarsanixEndpoint endpoint);

        void Stop();

        void Attach(GarsanixTrafficJournal journal);
    }
}
