/*
 * Routes scalar messages between one Garsanix endpoint and the bindings of attached layer layouts.
 * Start subscribes to the endpoint and creates the layer-channel index, so it must run before
 * Attach(layer), Remove or FetchInboundBindings; the journal must be attached before traffic
 * flows, since both message handlers write to it. Attach stores each layer's inbound bindings
 * under routing keys from the formatter and subscribes to its outbound bindings. Inbound messages
 * are formatted into the same kind of key and handed to the matching binding, while outbound
 * SubmitMessage events become SetState calls on the endpoint.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Daltetia.Data;
using Daltetia.Session;

namespace Daltetia.IO.Providers
{
	/// <summary>
	/// NonShared creation gives each import its own mediator with its own indexes and formatter.
	/// </summary>
	[Export("layer.conn.med.concurrent", typeof(IGarsanixConnectionLayersMediator))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class GarsanixConnectionLayersMediatorStrategy1 : IDisposable, IGarsanixConnectionLayersMediator
	{
        #region Properties
		private readonly IRoutingKeyFormatter _keyFormatter;

        /// <summary>
        /// Set by Start and cleared by Dispose; both message handlers and Stop read it.
        /// </summary>
        private IGarsanixEndpoint _endpoint;

        GarsanixTrafficJournal _journal;

        /// <summary>
        /// For each layer, the distinct outbound bindings this mediator subscribed to, kept so they
        /// can be unsubscribed on re-attach, Remove or Dispose.
        /// </summary>
        private readonly ConcurrentDictionary<ILayerModelLayout, List<IOutboundScalarBinding>> _outboundScalarBindingsIndex;

        /// <summary>
        /// Routing key to inbound binding across all attached layers; each key maps to exactly one
        /// binding.
        /// </summary>
        private readonly ConcurrentDictionary<string, IInboundScalarBinding> _inboundScalarRoutes;

        private readonly ExportLifetimeContext<IRoutingKeyFormatter> _keyFormatterLtc;

        private bool _isDisposed;

        /// <summary>
        /// Layer-channel key to that layer's inbound bindings, served by FetchInboundBindings;
        /// created in Start, not in the constructor.
        /// </summary>
        private ConcurrentDictionary<string, List<IInboundScalarBinding>> _index1;
        #endregion

        #region Constructor

        [ImportingConstructor]
        public GarsanixConnectionLayersMediatorStrategy1([Import("layered.key.formatter")] ExportFactory<IRoutingKeyFormatter> keyFormatterFactory)
        {
            _outboundScalarBindingsIndex = new ConcurrentDictionary<ILayerModelLayout, List<IOutboundScalarBinding>>();
            _inboundScalarRoutes = new ConcurrentDictionary<string, IInboundScalarBinding>();
            // The lifetime context owns the formatter export and is disposed along with this
            // mediator.
            _keyFormatterLtc = keyFormatterFactory.CreateExport();
            _keyFormatter = _keyFormatterLtc.Value;
		}
		#endregion
        #region Public Methods

        public void Remove(ILayerModelLayout layer)
        {
            if (_outboundScalarBindingsIndex.TryRemove(layer, out var boundScalars))
            {
                boundScalars.ForEach(b => b.SubmitMessage -= Outbound_scalarChanged);
            }

            // Routes are removed by key alone, so if another attached layer uses the same key,
            // that route goes too.
            var formattedKeys = layer.AllEntities.Where(x => x.InboundBinding is IInboundScalarBinding).Select(e => _keyFormatter.Format(e)).ToList();
            formattedKeys.ForEach(k =>
            {
                _inboundScalarRoutes.TryRemove(k, out _);
            });

            // Remove for convenient lookup for a set of bindings for matching layer-channel pair
            _index1.TryRemove(Index1KeyFormatter(layer.LayerNumber, layer.ChannelNumber), out _);
        }

        /// <summary>
        /// Layer 3 on channel 5 yields "3_5".
        /// </summary>
        private string Index1KeyFormatter(int layerNumber, int channelNumber)
        {
            return $"{layerNumber}_{channelNumber}";
        }

        public void Attach(ILayerModelLayout layer)
        {
            // Deferred query that is enumerated twice below, so the formatter runs for each
            // inbound entity on both passes.
            var boundInputs = layer.AllEntities.Where(x => x.InboundBinding is IInboundScalarBinding)
                                                            .Select(e =>
                                                            {
                                                                return new
                                                                {
                                                                    Key = _keyFormatter.Format(e),
                                                                    Binding = e.InboundBinding as IInboundScalarBinding
                                                                };
                                                            });

            var allBoundOutputScalars = layer.AllEntities.Select(e => e.OutboundBinding).OfType<IOutboundScalarBinding>();
            var revisedBoundScalars = allBoundOutputScalars.Distinct().ToList();
            // Unsubscribing the previous list first keeps a re-attached layer from subscribing a
            // binding twice.
            if (_outboundScalarBindingsIndex.TryRemove(layer, out var previousScalars))
            {
                previousScalars.ForEach(b => b.SubmitMessage -= Outbound_scalarChanged);
            }
            
            // Binder responsibility: update wiring to use latest layer state.
            revisedBoundScalars.ToList().ForEach(b => b.SubmitMessage += Outbound_scalarChanged);                

            // TryAdd keeps an existing entry, so when two entities or layers produce the same key
            // the first binding registered wins.
            boundInputs.ToList().ForEach(r => _inboundScalarRoutes.TryAdd(r.Key, r.Binding));

            _outboundScalarBindingsIndex.TryAdd(layer, revisedBoundScalars);

            // TryAdd again: re-attaching a layer-channel pair that is already present leaves the
            // earlier binding list in place.
            _index1.TryAdd(Index1KeyFormatter(layer.LayerNumber, layer.ChannelNumber), boundInputs.Select(i => i.Binding).ToList());            
        }

        public List<IInboundScalarBinding> FetchInboundBindings(int layerNumber, int channelNumber)
        {
            var key = Index1KeyFormatter(layerNumber, channelNumber);
            // A pair with no attached layer throws a plain Exception naming the key, such as
            // "3_5".
            if (_index1.TryGetValue(key, out var bindings))
                return bindings;
            else throw new Exception("Failed to find binding for " + key);
        }

        private void Outbound_scalarChanged(object sender, GarsanixScalarMessageEventArgs e)
        {
            // Uses the endpoint's five-argument SetState, then journals the message once it has
            // been handed over.
            _endpoint.SetState(e.ObjectNumber, e.MethodNumber, e.TypeId, e.LayerNumber, e.Payload);
            _journal.LogSentMessage(e);
        }

        private void Endpoint_ScalarMessageReceived(object sender, GarsanixScalarMessageEventArgs e)
        {
            // Layer 0 messages are dropped before lookup and are not journaled.
            if (e.LayerNumber == 0)
                return;

            // Routing depends on the formatter giving an incoming message the same key it gave the
            // bound entity in Attach.
            var key = _keyFormatter.Format(e);

            if (_inboundScalarRoutes.TryGetValue(key, out var binding))
            {
                binding.Parse(e);
                _journal.LogRouted(e);
            }
            else
            {
                _journal.LogUnrouted(e);
            }
        }
        
        public void Attach(GarsanixTrafficJournal journal)
        {
            _journal = journal;
        }

        /// <summary>
        /// Calling Start again adds a second subscription and replaces _index1 with an empty
        /// dictionary, losing the earlier layer-channel entries.
        /// </summary>
        public void Start(IGarsanixEndpoint endpoint)
        {
            _endpoint = endpoint;

            _endpoint.ScalarMessageReceived += Endpoint_ScalarMessageReceived;

            // Strategy-specific init
            _index1 = new ConcurrentDictionary<string, List<IInboundScalarBinding>>();
        }

        public void Stop()
        {
            // Leaves _endpoint and all layer wiring in place; removing a handler that is not
            // attached has no effect, so Dispose may follow Stop.
            _endpoint.ScalarMessageReceived -= Endpoint_ScalarMessageReceived;
        }

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Remove event handlers
                    _endpoint.ScalarMessageReceived -= Endpoint_ScalarMessageReceived;
                    _endpoint = null;
                    _outboundScalarBindingsIndex.ToList().ForEach(layer =>
                    {
                        layer.Value.ForEach(binding => binding.SubmitMessage -= Outbound_scalarChanged);
                    });

                    // Releases the formatter export created in the constructor.
                    _keyFormatterLtc.Dispose();
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
