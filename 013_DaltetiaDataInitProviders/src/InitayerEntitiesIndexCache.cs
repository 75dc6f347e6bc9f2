/*
 * Looks up a resource key for a given model, interface, channel and layer from per-model indexes
 * stored in the assembly as gzip-compressed XML. FetchResourceKey first checks an in-memory
 * dictionary keyed by model number. On a miss, LoadIndex reads, decompresses and deserializes that
 * model's index and stores it there, so each model is loaded at most once per instance. Because
 * the export is NonShared, each importer gets its own empty cache.
 */
using Daltetia.Data.Providers;
using Daltetia.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Daltetia.Data.Init.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class InitayerEntitiesIndexCache
    {
        /// <summary>
        /// Holds one deserialized index per model number and is filled only by LoadIndex.
        /// </summary>
        private Dictionary<int, GroupInputLayerEntitiesIndex> _index;

        public InitayerEntitiesIndexCache()
        {
            _index = new Dictionary<int, GroupInputLayerEntitiesIndex>();
        }

        public string FetchResourceKey(int modelNumber, int interfaceNumber, int channelNumber, int layerNumber)
        {
            GroupInputLayerEntitiesIndex ix;

            if (_index.TryGetValue(modelNumber, out ix))
            {
                // First throws InvalidOperationException when no item matches all three numbers,
                // so a missing combination surfaces as an exception rather than null.
                return ix.Items.First(i => i.ChannelNumber == channelNumber && i.LayerNumber == layerNumber && i.InterfaceNo == interfaceNumber).ResourceKey;
            }
            else
            {
                // LoadIndex adds the new index to _index itself, so the next call for this model
                // takes the cached branch.
                ix = LoadIndex(modelNumber);
                return ix.Items.First(i => i.ChannelNumber == channelNumber && i.LayerNumber == layerNumber && i.InterfaceNo == interfaceNumber).ResourceKey;
            }
        }

        private GroupInputLayerEntitiesIndex LoadIndex(int modelNumber)
        {
            // For model 42 the full name becomes
            // "Daltetia.Data.Init.Providers.Resources.device.42.group.input.layer.initial.values.index.gz".
            string rn = String.Format("device.{0}.group.input.layer.initial.values.index.gz", modelNumber);

            // Fetch returns null when no embedded resource has that name, and that case becomes a
            // ResourceException carrying the model number.
            Stream st = Fetch(rn);

            if (st == null)
            {
                throw new ResourceException()
                {
                    ResourceType = "channel layer initial index values",
                    ModelNumber = modelNumber
                };
            }

            // Disposing the GZipStream and then st closes the resource stream once deserialization
            // finishes.
            using (st)
            {
                using (Stream gs = new GZipStream(st, CompressionMode.Decompress))
                {
                    GroupInputLayerEntitiesIndex ix = XmlFile.Deserialize<GroupInputLayerEntitiesIndex>(gs);
                    _index.Add(modelNumber, ix);

                    return ix;
                }
            }
        }

        private Stream Fetch(string resourceName)
        {
            // Manifest resource names are namespace-qualified, so this prefix turns the short name
            // into the full one.
            string rn = "Daltetia.Data.Init.Providers.Resources." + resourceName;

            Stream st = GetType().Assembly.GetManifestResourceStream(rn);

            return st;
        }
    }
}
