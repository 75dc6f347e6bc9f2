/*
 * Copies meter readings from a source device into a destination device's meter entities as the
 * source's scalar messages arrive. Forward collects the destination's input and output meter
 * entities, then gets or creates one Host per source device and binds the destination to it. Each
 * Host keys the destination's scalar bindings by routing key and listens to the source endpoint's
 * ScalarMessageReceived while it has at least one target. A message reaches a destination only
 * when the key formatted from it matches a key formatted from one of that destination's entities.
 * StopForwarding detaches a destination from every source, and a terminating source removes and
 * disposes its Host.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
    // Scalar messages are forwarded to lots target devices.  The target
    // devices don't receive the message at the same time.

    // Inbound blobs are not forwarded.


    // Device1 messages forward to Device2.
    [Export(typeof(IDeviceCurrentStateForwardingProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceValueForwardingProvider : IDeviceCurrentStateForwardingProvider
    {
        private readonly ExportFactory<IRoutingKeyFormatter> _keyformatter;
        private readonly ConcurrentDictionary<IDevice, Host> _forwardingHosts;

        [ImportingConstructor]
        public DeviceValueForwardingProvider([Import("layer.zero.key.formatter")]
                                             ExportFactory<IRoutingKeyFormatter> keyformatter)
        {
            _keyformatter = keyformatter;
            _forwardingHosts = new ConcurrentDictionary<IDevice, Host>();
        }

        public void Forward(IDevice source, IDevice destination, DeviceCurrentStateForwardingOptions options)
        {
            // Validate
            if (source == null) throw new ArgumentNullException("source");
            if (destination == null) throw new ArgumentNullException("destination");
            if (options == null) throw new ArgumentNullException("options");
            if (source == destination) throw new ArgumentException("Source and destination devices cannot be the same device");

            var entities = new List<EntityBase>();

            // The meters are taken from the destination, not the source, because their inbound
            // bindings are what parse the forwarded messages.
            if (options.ForwardInputMeters)
            {
                var inputChannels = destination.Layout.InputChannels.OfType<IInputDspModel>().ToList();
                inputChannels.ForEach(i => entities.AddRange(i.Values.OfType<MeterLevel>()));
            }

            if (options.ForwardOutputMeters)
            {
                var outputChannels = destination.Layout.OutputDsps.ToList();
                outputChannels.ForEach(i => entities.AddRange(i.Values.OfType<MeterLevel>()));
            }

            // Example: with both options off, or with a destination that has no meter values, the
            // list stays empty and nothing is bound.
            if (entities.Count == 0)
            {
                throw new InvalidOperationException("No entities selected to forward.  Please check the options");
            }

            // Bind
            var host = _forwardingHosts.GetOrAdd(source,
                s =>
                {
                    // The Terminated handler is attached in the same step that creates the
                    // source's Host, and SourceDevice_Terminated removes it again.
                    s.Terminated += SourceDevice_Terminated;
                    return new Host(s, _keyformatter.CreateExport());
                }
             );

            if (host.IsBoundTo(destination))
            {
                throw new InvalidOperationException("This source device is already forwarding to the specified destination device");
            }

            host.Bind(destination, entities);
        }

        public void StopForwarding(IDevice destination)
        {
            // Copies the map first, then unbinds the destination from every Host. Hosts that do
            // not hold the destination are unchanged, and hosts left with no targets stay in the
            // map.
            _forwardingHosts.ToList().ForEach(kvp => kvp.Value.Unbind(destination));
        }

        /// <summary>
        /// Removes and disposes the source's Host so that its message handler is detached once the
        /// device ends.
        /// </summary>
        private void SourceDevice_Terminated(object sender, EventArgs e)
        {
            ((IDevice)sender).Terminated -= SourceDevice_Terminated;
            _forwardingHosts.TryRemove((IDevice)sender, out Host host);
            host.Dispose();
        }

        /// <summary>
        /// Owns the formatter export for one source device and a lookup table per destination.
        /// Incoming messages are keyed with the same formatter that keyed the destination's
        /// entities, so both sides produce comparable keys.
        /// </summary>
        private sealed class Host : IDisposable
        {
            private readonly ExportLifetimeContext<IRoutingKeyFormatter> _formatterLtc;
            private readonly IDevice _sourceDevice;
            private readonly ConcurrentDictionary<IDevice, Dictionary<string, IInboundScalarBinding>> _targets;
            private bool disposedValue;

            public Host(IDevice sourceDevice, ExportLifetimeContext<IRoutingKeyFormatter> formatterLtc)
            {
                _targets = new ConcurrentDictionary<IDevice, Dictionary<string, IInboundScalarBinding>>();
                _formatterLtc = formatterLtc;
                _sourceDevice = sourceDevice;
            }

            public void Bind(IDevice forwardToDevice, List<EntityBase> entities)
            {
                // TryAdd fails when the destination already has a table, and that failure is
                // thrown as an exception. The table maps each entity's routing key to its inbound
                // binding, or to null where that binding is not scalar.
                if (_targets.TryAdd(
                    forwardToDevice,
                    entities.ToDictionary(
                                   e => _formatterLtc.Value.Format(e),
                                   e => e.InboundBinding as IInboundScalarBinding)
                             )
                    )
                {
                    // Attach to the handler on the first successful bind
                    if (_targets.Count == 1)
                        (_sourceDevice.Connection as IGarsanixEndpoint).ScalarMessageReceived += Source_ScalarMessageReceived;
                }
                else
                {
                    throw new InvalidOperationException("This target device is already bound");
                }
            }

            /// <summary>
            /// Each matching binding parses the source's message as if it came from the
            /// destination. An exception from one destination is swallowed, so the remaining
            /// destinations still receive the message.
            /// </summary>
            private void Source_ScalarMessageReceived(object sender, GarsanixScalarMessageEventArgs e)
            {
                var routingKey = _formatterLtc.Value.Format(e);

                foreach (var forward in _targets.Values)
                {
                    try
                    {
                        if (forward.TryGetValue(routingKey, out IInboundScalarBinding binding))
                        {
                            binding.Parse(e);
                        }
                    }
                    catch
                    {
                        // Ignore
                    }
                }
            }

            internal void Unbind(IDevice destination)
            {
                if (_targets.TryRemove(destination, out Dictionary<string, IInboundScalarBinding> _))
                {
                    // Only removing the last target detaches the handler, matching the attach on
                    // the first bind.
                    if (_targets.Count == 0)
                    {
                        (_sourceDevice.Connection as IGarsanixEndpoint)
                            .ScalarMessageReceived -= Source_ScalarMessageReceived;
                    }
                }
            }

            internal bool IsBoundTo(IDevice destination)
            {
                return _targets.ContainsKey(destination);
            }

            /// <summary>
            /// Detaches the message handler once; disposedValue makes any later call do nothing.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        (_sourceDevice.Connection as IGarsanixEndpoint)
                            .ScalarMessageReceived -= Source_ScalarMessageReceived;
                    }

                    disposedValue = true;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
