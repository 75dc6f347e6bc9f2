/*
 * Maps a model, interface, channel and layer to the resource key of that layer's initial values.
 * It reads a per-model index from a gzipped XML resource embedded in this assembly on first use,
 * then keeps it in a dictionary for later lookups. Each import gets its own instance, so the
 * stored indexes last only as long as the object that holds the cache.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Daltetia.Data.Providers;
using Daltetia.Xml;

namespace Daltetia.Data.Init.Providers
{
    [Export()]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class InitLayerEntitiesIndexCache
    {
        /// <summary>
        /// Keyed by model number, and concurrent so parallel lookups can read and add entries
        /// without locking.
        /// </summary>
        private readonly ConcurrentDictionary<int, GroupInputLayerEntitiesIndex> _index = new ConcurrentDictionary<int, GroupInputLayerEntitiesIndex>();

        public string FetchResourceKey(int modelNumber, int interfaceNumber, int channelNumber, int layerNumber)
        {
            GroupInputLayerEntitiesIndex index;
            if (_index.TryGetValue(modelNumber, out index))
            {
                // First throws InvalidOperationException when the index has no entry matching this
                // interface, channel and layer.
                return index.Items.First(i => i.ChannelNumber == channelNumber && i.LayerNumber == layerNumber && i.InterfaceNo == interfaceNumber).ResourceKey;
            }
            else
            {
                var result = LoadIndex(modelNumber);
                return result.Items.First(i => i.ChannelNumber == channelNumber && i.LayerNumber == layerNumber && i.InterfaceNo == interfaceNumber).ResourceKey;
            }
        }

        private GroupInputLayerEntitiesIndex LoadIndex(int modelNumber)
        {
            // For example, model 7 gives device.7.group.input.layer.initial.values.index.gz.
            var resourceKey = string.Format("device.{0}.group.input.layer.initial.values.index.gz", modelNumber);

            var stream = Fetch(resourceKey);
            if (stream == null)
            {
                var ex = new ResourceException(Properties.Resources.GroupInputLayerEntitiesIndexResourceMissingExMsg);
                ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                throw ex;
            }

            using (stream)
            {
                using (Stream gzStream = new GZipStream(stream, CompressionMode.Decompress))
                {
                    var result = XmlFile.Deserialize<GroupInputLayerEntitiesIndex>(gzStream);
                    // If another thread stored this model first, TryAdd keeps that entry and this
                    // call still returns its own copy.
                    _index.TryAdd(modelNumber, result);
                    return result;
                }
            }
        }

        private Stream Fetch(string resourceName)
        {
            // Manifest names are prefixed with the namespace and Resources; an unknown name gives
            // null, which LoadIndex turns into a ResourceException carrying the model number.
            var name = typeof(InitLayerEntitiesIndexCache).Namespace + ".Resources." + resourceName;
            return GetType().Assembly.GetManifestResourceStream(name);
        }
    }
}
