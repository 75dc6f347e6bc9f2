using Daltetia.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.IO.Providers
{
    /// <summary>Manages the distribution of state from outbound endpoints to their associated inbound endpoints.
    /// 
    /// This concrete type represents a parallel implementation dealing with binding routing by using conrete objects instead
    /// of abstract references. The interaction between cutting-edge bindings and their peer relationship is strongly
    /// typed. Because this class is strongly-typed versus weak-typed the conjoining algorithm associated with
    /// the base class is overridden to allow this stronger type interaction.</summary>
    [Export("layer.conn.med.locking", typeof(IGarsanixConnectionLayersMediator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class GarsanixConnectionLayersMediatorStrategy2 : IDisposable, IGarsanixConnectionLayersMediator
    {
        [Import("layered.key.formatter")]
        private IRoutingKeyFormatter _keyFormatter;
        private IGarsanixEndpoint _endpoint;
        private GarsanixTrafficJournal _journal;

        private Dictionary<ILayerModelLayout, List<IOutboundScalarBinding>> _outboundScalarBindingsIndex
            = new Dictionary<ILayerModelLayout, List<IOutboundScalarBinding>>();

        private Dictionary<string, IInboundScalarBinding> _inboundScalarRoutes = new Dictionary<string, IInboundScalarBinding>();
        private object _padlock = new object();
        private bool _disposed;
        private Dictionary<string, List<IInboundScalarBinding>> _index1;

        public GarsanixConnectionLayersMediatorStrategy2()
        { }

        public void Remove(ILayerModelLayout layer)
        {
            // Throws KeyNotFoundException if the layer was never attached; the lookup runs before
            // the lock, so a concurrent Attach or Remove of the same layer can race with it.
            var outboundActions = _outboundScalarBindingsIndex[layer];
            // The routing keys are materialised with ToList before the lock so that formatting
            // them never runs while the lock is held.
            var inboundRoutingKeys =
                layer
                .AllEntities
                .Where(x => x.InboundBinding is IInboundScalarBinding)
                .Select(e => _keyFormatter.Format(e))
                .ToList();

            lock (_padlock)
            {
                // Unhooking every outbound binding stops further SubmitMessage events from this
                // layer reaching the endpoint once the layer is gone.
                outboundActions.ForEach(b => b.SubmitMessage -= outbound_scalarChanged);
                inboundRoutingKeys.ForEach(k => _inboundScalarRoutes.Remove(k));
                _outboundScalarBindingsIndex.Remove(layer);
                // Removing a key that is absent is a no-op, so only the first lookup in this
                // method can throw.
                _index1.Remove(Index1KeyFormatter(layer.LayerNumber, layer.ChannelNumber));
            }
        }

        /// <summary>
        /// Layer 3 on channel 2 gives the key "3_2".
        /// </summary>
        private string Index1KeyFormatter(int layerNumber, int channelNumber)
        => string.Format("{0}_{1}", layerNumber, channelNumber);

        /// <summary>
        /// Must be called after Start, because the layer-and-channel index is only created there.
        /// Attaching the same layer twice, or two entities with the same routing key, throws
        /// ArgumentException inside the lock, which can leave some handlers already subscribed.
        /// </summary>
        public void Attach(ILayerModelLayout layer)
        {
            // This query is deferred, so it is enumerated twice below, once for the routes and
            // once for the layer index. The key formatter therefore runs twice for each entity.
            var inbound =
                layer
                .AllEntities
                .Where(x => x.InboundBinding is IInboundScalarBinding)
                .Select(e => new { Key = _keyFormatter.Format(e), Binding = (IInboundScalarBinding)e.InboundBinding });

            // Distinct ensures that a binding shared by several entities is subscribed only once.
            // Otherwise each change would be sent to the endpoint once per entity.
            var outboundActions =
                layer
                .AllEntities
                .Select(e => e.OutboundBinding)
                .OfType<IOutboundScalarBinding>()
                .Distinct()
                .ToList();

            lock (_padlock)
            {
                outboundActions
                    .ToList()
                    .ForEach(b => b.SubmitMessage += outbound_scalarChanged);
                inbound
                    .ToList()
                    .ForEach(r => _inboundScalarRoutes.Add(r.Key, r.Binding));
                _outboundScalarBindingsIndex.Add(layer, outboundActions);

                _index1.Add(Index1KeyFormatter(layer.LayerNumber, layer.ChannelNumber),
                    inbound.Select(i => i.Binding).ToList());
            }
        }

        public List<IInboundScalarBinding> FetchInboundBindings(int layerNumber, int channelNumber)
        {
            lock (_padlock)
            {
                // Throws KeyNotFoundException for a layer and channel pair that has not been
                // attached. The caller receives the stored list itself rather than a copy.
                return _index1[Index1KeyFormatter(layerNumber, channelNumber)];
            }
        }

        /// <summary>
        /// Runs on whatever thread raises SubmitMessage. The lock serialises endpoint writes with
        /// inbound parsing and with changes to the routing tables, while the journal write stays
        /// outside the lock.
        /// </summary>
        private void outbound_scalarChanged(object sender, GarsanixScalarMessageEventArgs e)
        {
            lock (_padlock)
            {
                _endpoint.SetState(e.ObjectNumber, e.MethodNumber, e.TypeId, e.LayerNumber, e.Payload);
            }

            _journal.LogSentMessage(e);
        }

        private void _endpoint_ScalarMessageReceived(object sender, GarsanixScalarMessageEventArgs e)
        {
            // Messages addressed to layer 0 are dropped without being routed or journalled.
            if (e.LayerNumber == 0)
            {
                return;
            }

            var receivedRouteKey = _keyFormatter.Format(e);
            IInboundScalarBinding destination;

            // The route lookup happens inside the lock, so it cannot run while Attach or Remove is
            // changing the dictionary.
            bool routeFound;
            lock (_padlock)
            {
                routeFound = _inboundScalarRoutes.TryGetValue(receivedRouteKey, out destination);
            }

            if (routeFound)
            {
                /// Important - place lock around the 'Parse' because we are updating the target binding's state.
                /// This should be perfectly safe because the design of the system is such that no two IInboundBindings
                /// can map to the same index which is the combination of layer number (channel number is implied).
                lock (_padlock)
                {
                    destination.Parse(e);
                }

                _journal.LogRouted(e);
            }
            else
            {
                _journal.LogUnrouted(e);
            }
        }

        /// <summary>
        /// Must be called before traffic flows, because both handlers write to the journal without
        /// a null check.
        /// </summary>
        public void Attach(GarsanixTrafficJournal journal)
        {
            _journal = journal;
        }

        /// <summary>
        /// Subscribing before the index is created means an early message can still route through
        /// the route dictionary, but FetchInboundBindings and Attach need the index to exist.
        /// Calling Start a second time discards every layer-and-channel entry.
        /// </summary>
        public void Start(IGarsanixEndpoint endpoint)
        {
            _endpoint = endpoint;
            _endpoint.ScalarMessageReceived += _endpoint_ScalarMessageReceived;

            // the idea with a dictionary of layer-number and channel-number key includes to complement the other indexer. this
            // indexes provide for quick lookup.
            _index1 = new Dictionary<string, List<IInboundScalarBinding>>();
        }

        public void Stop()
        {
            // Throws NullReferenceException if Start was never called.
            _endpoint.ScalarMessageReceived -= _endpoint_ScalarMessageReceived;
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _endpoint.ScalarMessageReceived -= _endpoint_ScalarMessageReceived;

                    /// Perform cleanup for layers
                    _outboundScalarBindingsIndex.ToList().ForEach(layer => {
                        layer.Value.ForEach(binding => binding.SubmitMessage -= outbound_scalarChanged);
                    });
                }
                _disposed = true;
            }
        }

        public void Dispose() => Dispose(true);
    }
}
