/*
 * Applies stored initial values to the entities of one channel layer. It asks the index cache for
 * the layer's resource key, then reads that gzipped XML resource into scalar and binary lists. It
 * matches those values to entities by object and method number and feeds each match to the
 * entity's inbound binding as if it were a received message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Daltetia.Xml;

namespace Daltetia.Data.Init.Providers
{
    [Export(typeof(IInitialiseChannelLayerEntityProvider))]
    [PartCreationPolicy(CreationPolicy.Any)]
    internal sealed class InitialiseChannelLayerEntityProvider : IInitialiseChannelLayerEntityProvider
    {
        /// <summary>
        /// Created once in the constructor, so this provider keeps one cache instance, and every
        /// index it loads, for its whole life.
        /// </summary>
        private readonly ExportLifetimeContext<InitLayerEntitiesIndexCache> _cache;

        [ImportingConstructor()]
        public InitialiseChannelLayerEntityProvider(ExportFactory<InitLayerEntitiesIndexCache> factory)
        {
            _cache = factory.CreateExport();
        }

        public void Parse(int modelNumber, int interfaceNumber, int channelNumber, int layerNumber, IEnumerable<EntityBase> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            if (modelNumber < 1)
            {
                throw new ArgumentException("modelNumber");
            }

            if (interfaceNumber < 1)
            {
                throw new ArgumentException("interfaceNumber");
            }

            // Empty input returns before any lookup, so a missing index or resource is not
            // reported in that case.
            var list = entities.ToList();
            if (!list.Any())
            {
                return;
            }

            // Channel and layer numbers are not range-checked here; an unknown combination fails
            // inside the cache lookup.
            var resourceKey = _cache.Value.FetchResourceKey(modelNumber, interfaceNumber, channelNumber, layerNumber);

            var stream = Fetch(resourceKey);
            if (stream == null)
            {
                var ex = new ResourceException(Properties.Resources.LayerInitialValuesResourceMissingExMsg);
                ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                ex.Data[Properties.Resources.LayerNumberDataKey] = layerNumber;
                ex.Data[Properties.Resources.ChannelNumberDataKey] = channelNumber;
                throw ex;
            }

            LayerInitialValues lv;
            using (stream)
            {
                using (var gzStream = new GZipStream(stream, CompressionMode.Decompress))
                {
                    lv = XmlFile.Deserialize<LayerInitialValues>(gzStream);
                }
            }

            // Inner join on (ObjectNumber, MethodNumber): entities without a stored value and
            // values without an entity are skipped, and duplicates on either side give one Parse
            // call per pair. ToList gathers all pairs before any Parse runs; a binding that is not
            // IInboundScalarBinding throws InvalidCastException.
            lv.Scalars.Join(list, s => new { ObjectNumber = s.ObjectNumber, MethodNumber = s.MethodNumber }, e => new { ObjectNumber = e.ObjectNumber, MethodNumber = e.MethodNumber }, (s, e) => new
            {
                init = new Action(() => ((IInboundScalarBinding)e.InboundBinding).Parse(new GarsanixScalarMessageEventArgs { Payload = s.Value })),
            }).ToList().ForEach(x => x.init());

            // Same pairing for byte values, with NumBytes taken from the array length cast to
            // short.
            lv.Binaries.Join(list, s => new { ObjectNumber = s.ObjectNumber, MethodNumber = s.MethodNumber }, e => new { ObjectNumber = e.ObjectNumber, MethodNumber = e.MethodNumber }, (s, e) => new
            {
                init = new Action(() => ((IInboundBlobBinding)e.InboundBinding).Parse(new GarsanixBinaryMessageEventArgs { Payload = s.Value, NumBytes = (short)s.Value.Length })),
            }).ToList().ForEach(x => x.init());
        }

        internal Stream Fetch(string resourceName)
        {
            var name = typeof(InitialiseChannelLayerEntityProvider).Namespace + ".Resources." + resourceName;
            return GetType().Assembly.GetManifestResourceStream(name);
        }
    }
}
