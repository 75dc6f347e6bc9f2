/*
 * Contract that ties layer models and a traffic journal to an endpoint, with start, stop and
 * dispose.
 */
namespace Daltetia.IO.Providers
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using Daltetia.Data;
    using Daltetia.Dbug;

    interface IGarsanixConnectionLayersMediator
    {
        void Attach(ILayerModelLayout layer);
        void Dispose();
        /// <summary>
        /// Returns the inbound scalar bindings for one layer and channel number pair.
        /// </summary>
        List<IInboundScalarBinding> FetchInboundBindings(int layerNumber, int channelNumber);
        void Remove(ILayerModelLayout layer);
        void Start(IGarsanixEndpoint endpoint);
        void Stop();
        /// <summary>
        /// Shares the Attach name with the layer overload but takes a traffic journal instead.
        /// </summary>
        void Attach(GarsanixTrafficJournal journal);
    }
}
