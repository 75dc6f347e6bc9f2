/*
 * Finds which object and method pairs make up one device channel layer for a given model and
 * interface number. On first use per model, an overlay index is read from an embedded gzip XML
 * resource and cached on this instance. Exactly one index row must cover the interface in its
 * range and match the channel and layer. That row's resource key names a second compressed
 * resource holding the expected layer members, which are copied into a read-only Result.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

using Daltetia.Xml;

namespace Daltetia.Data.Providers
{
    [Export(typeof(ILayerSyncInfoFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class LayerSyncInfoFactoryXmlProvider : ILayerSyncInfoFactory
    {
        /// <summary>
        /// Keyed by model number only. Because the part is created non-shared, each instance has
        /// its own cache and reads an index again the first time it meets a model.
        /// </summary>
        private readonly ConcurrentDictionary<int, ModelOverlaysIndex> _cachedIndexes =
            new ConcurrentDictionary<int, ModelOverlaysIndex>();

        /// <summary>See <see cref="ILayerSyncInfoFactory"/> </summary>
        public ILayerSyncInfo Fetch(int modelNumber, int interfaceNumber, int deviceChannelNo, int layerNumber)
        {
            ModelOverlaysIndex rawIndex;

            // Two concurrent callers may both miss and both read the index; TryAdd keeps the first
            // stored copy, and each caller still uses its own copy for that call.
            if (!_cachedIndexes.TryGetValue(modelNumber, out rawIndex))
            {
                var name = string.Format("Daltetia.Data.Providers.Resources.device.overlays.sync.{0}.index.gz", modelNumber);
                Stream fStream = GetType().Assembly.GetManifestResourceStream(name);

                if (fStream == null)
                {
                    var ex = new ResourceException(Properties.Resources.ModelOverlaysIndexResourceMissingExMsg);
                    ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                    ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                    ex.Data[Properties.Resources.LayerNumberDataKey] = layerNumber;
                    throw ex;
                }

                using (fStream)
                using (Stream decompressedStream = new GZipStream(fStream, CompressionMode.Decompress))
                {
                    rawIndex = XmlFile.Deserialize<ModelOverlaysIndex>(decompressedStream);
                }

                _cachedIndexes.TryAdd(modelNumber, rawIndex);
            }

            // Interface bounds are inclusive: a row with frm 2 and to 5 matches interfaces 2
            // through 5, while channel and layer must match exactly.
            var items = rawIndex.IndexItems
                                .Where(
                                    i =>
                                        interfaceNumber >= i.InterfaceFrom
                                        && interfaceNumber <= i.InterfaceTo
                                        && i.ChannelNumber == deviceChannelNo
                                        && i.LayerNumber == layerNumber
                                )
                                .ToList();

            // Zero or several matching rows raise the same missing-resource exception with all
            // four numbers attached; only a unique row is loaded.
            switch (items.Count())
            {
                case 0:
                    {
                        var ex = new ResourceException(Properties.Resources.ModelOverlaysIndexResourceMissingExMsg);
                        ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                        ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                        ex.Data[Properties.Resources.LayerNumberDataKey] = layerNumber;
                        ex.Data[Properties.Resources.ChannelNumberDataKey] = deviceChannelNo;
                        throw ex;
                    }
                case 1:
                    {
                        // The row's res attribute is appended to the resources namespace prefix to
                        // form the embedded resource name.
                        string typeName = "Daltetia.Data.Providers.Resources." + items.First().ResourceKey;

                        Stream fStream = GetType().Assembly.GetManifestResourceStream(typeName);
                        ChannelLayerSyncExpectedResponse deserialized;

                        using (fStream)
                        using (Stream decompressedStream = new GZipStream(fStream, CompressionMode.Decompress))
                        {
                            deserialized = XmlFile.Deserialize<ChannelLayerSyncExpectedResponse>(decompressedStream);
                        }

                        // Members are copied into new LayerMemberInfo objects and wrapped
                        // read-only, so the result does not expose the deserialized objects.
                        var result = new Result
                        {
                            ModelNumber = modelNumber,
                            InterfaceNumber = interfaceNumber,
                            DeviceChannelNo = deviceChannelNo,
                            LayerNumber = layerNumber,
                            _members = deserialized.LayerMembers.Select(
                                i => new LayerMemberInfo
                                {
                                    MethodNumber = i.MethodNumber,
                                    ObjectNumber = i.ObjectNumber,
                                }
                            ).ToList().AsReadOnly(),
                        };
                        return result;
                    }
                default:
                    {
                        var ex = new ResourceException(Properties.Resources.ModelOverlaysIndexResourceMissingExMsg);
                        ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                        ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                        ex.Data[Properties.Resources.LayerNumberDataKey] = layerNumber;
                        ex.Data[Properties.Resources.ChannelNumberDataKey] = deviceChannelNo;
                        throw ex;
                    }
            }
        }

        [DebuggerDisplay("Chan:{DeviceChannelNo,nq}, Layer:{LayerNumber,nq}  {_members.Count,nq} item(s)  Device Model: {ModelNumber,nq}/{InterfaceNumber,nq}")]
        internal sealed class Result : ILayerSyncInfo
        {
            /// <summary>
            /// Filled by Fetch and exposed through Members as a sequence of the interface type.
            /// </summary>
            internal ReadOnlyCollection<LayerMemberInfo> _members;

            public IEnumerable<ILayerMemberInfo> Members
            {
                get { return _members; }
            }

            public int ModelNumber { get; internal set; }

            public int InterfaceNumber { get; internal set; }

            public int DeviceChannelNo { get; internal set; }

            public int LayerNumber { get; internal set; }
        }

        [DebuggerDisplay("(Obj,Meth): ({ObjectNumber,nq}, {MethodNumber,nq}) (layer info)")]
        internal sealed class LayerMemberInfo : ILayerMemberInfo
        {
            public uint ObjectNumber { get; internal set; }

            public uint MethodNumber { get; internal set; }
        }
    }
}
