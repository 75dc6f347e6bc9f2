/*
 * Builds a layer model for one device model, interface, channel and layer from two gzip-compressed
 * embedded resources. The resource index turns the four numbers into the names of a layer entity
 * resource and a channel map resource. The map is read with the XML serializer, and the entities
 * with a DataContractSerializer given the types listed by ResourcesProvider. Entity ids in the map
 * are resolved against the entities to build EQ curve parameter groups and the remaining items.
 * Each entity with a sequence key is then bound to its quantised sequence, and FetchPrototype
 * additionally strips all-pass marker steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using Daltetia.Xml;

namespace Daltetia.Data.Providers
{
    [Export(typeof(ILayerModelFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LayerModelFactoryXmlProvider : ILayerModelFactory
    {
        private readonly ResourcesProvider _resources;
        private readonly IQuantisedSequenceProvider _quantizedSeqProvider;
        /// <summary>
        /// Lazy, so the resource index is built on the first Fetch only and then reused by later
        /// calls.
        /// </summary>
        private readonly Lazy<GroupInputLayerResourceIndexes> _resourceIndex;

        [ImportingConstructor]
        public LayerModelFactoryXmlProvider(
            ResourcesProvider resources,
            IQuantisedSequenceProvider quantizedSeqProvider,
            Lazy<GroupInputLayerResourceIndexes> resourceIndex
        )
        {
            _resources = resources;
            _quantizedSeqProvider = quantizedSeqProvider;
            _resourceIndex = resourceIndex;
        }

        /// <summary>See <see cref="ILayerModelFactory"/> </summary>
        public ILayerModelLayout Fetch(int modelNumber, int interfaceNumber, int channelNumber, int layerNumber)
        {
            string layerResourceName, channelResourceName;
            // Both resource names are produced together with no existence check, so a name without
            // a matching embedded resource shows up below as a null stream.
            _resourceIndex.Value.GetResourceName(modelNumber, interfaceNumber, channelNumber, layerNumber, out layerResourceName, out channelResourceName);

            Stream layerStream = GetType().Assembly.GetManifestResourceStream(layerResourceName);

            if (layerStream == null)
            {
                // The exception carries all four lookup numbers in its Data dictionary, so the
                // failing combination can be read from the caught exception.
                var ex = new ResourceException(Properties.Resources.LayerModelResourceMissingExMsg);
                ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                ex.Data[Properties.Resources.LayerNumberDataKey] = layerNumber;
                ex.Data[Properties.Resources.ChannelNumberDataKey] = channelNumber;
                throw ex;
            }

            Stream channelStream = GetType().Assembly.GetManifestResourceStream(channelResourceName);

            if (channelStream == null)
            {
                var ex = new ResourceException(Properties.Resources.LogicalChannelmapResourceMissingExMsg);
                ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                ex.Data[Properties.Resources.LayerNumberDataKey] = layerNumber;
                ex.Data[Properties.Resources.ChannelNumberDataKey] = channelNumber;
                throw ex;
            }

            InputDspChannelLayerLogicalMap channelLayers;

            using (channelStream)
            {
                using (Stream decompressedStream = new GZipStream(channelStream, CompressionMode.Decompress))
                {
                    channelLayers = XmlFile.Deserialize<InputDspChannelLayerLogicalMap>(decompressedStream);
                }
            }

            LayerEntities entities;

            using (layerStream)
            {
                using (Stream decompressedStream = new GZipStream(layerStream, CompressionMode.Decompress))
                {
                    // preserveObjectReferences lets the stored graph share one entity instance
                    // between several references. The int.MaxValue item limit keeps large layer
                    // graphs from being rejected, and the known types cover entity subclasses in
                    // the graph.
                    var ser = new DataContractSerializer(
                        type: typeof(LayerEntities),
                        knownTypes: _resources.TypeList,
                        maxItemsInObjectGraph: int.MaxValue,
                        ignoreExtensionDataObject: false,
                        preserveObjectReferences: true,
                        dataContractSurrogate: null
                    );

                    entities = (LayerEntities)ser.ReadObject(decompressedStream);
                }
            }

            // The parser is built over the deserialized entities and is used below to turn each
            // list of entity ids from the channel map into entities.
            var parser = new EntitiesParserProvider(entities.Entities);
            var eqCurves = new List<EntityGroupBase>();

            // Each EQ curve map type is handled in its own pass, so eqCurves holds bell curves
            // first, then FIR high-shelf, then low-shelf, each in map order. Maps of any other
            // type produce no parameters.
            channelLayers.EqCurves.OfType<BellEqCurveParamsLogicalMap>().ToList().ForEach(
                i =>
                {
                    var p = new BellEqParameters(index: i.Index, values: parser.Select(i.Items));
                    eqCurves.Add(p);
                }
            );

            channelLayers.EqCurves.OfType<FirHighShelfEqCurveParamsLogicalMap>().ToList().ForEach(
                i =>
                {
                    var p = new FirHighShelfEqParameters(index: i.Index, values: parser.Select(i.Items));
                    eqCurves.Add(p);
                }
            );

            channelLayers.EqCurves.OfType<LowShelfEqCurveParamsLogicalMap>().ToList().ForEach(
                i =>
                {
                    eqCurves.Add(new LowShelfEqParameters(index: i.Index, values: parser.Select(i.Items)));
                }
            );

            // NonEqCurveEntities comes only from the map's plain item ids, while AllEntities is
            // the full deserialized list whether or not the map refers to each entity.
            var result = new Result
            {
                ModelNumber = modelNumber,
                InterfaceNumber = interfaceNumber,
                ChannelNumber = channelNumber,
                LayerNumber = layerNumber,
                NonEqCurveEntities = parser.Select(channelLayers.Items),
                EqCurveParameters = eqCurves.AsReadOnly(),
                AllEntities = entities.Entities.AsReadOnly(),
            };

            // Binding changes the entities in place after the result is built; AllEntities wraps
            // the same list, so the result sees the bound values.
            MakeInboundBindingsUseUseQuantizedValues(result.AllEntities);

            return result;
        }

        /// <summary>See <see cref="ILayerModelFactory"/> </summary>
        public ILayerModelLayout FetchPrototype()
        {
            // Builds the layer for model 3123, interface 1, channel 1, layer 1 through Fetch, then
            // removes all-pass marker steps from each entity's quantised sequence.
            ILayerModelLayout result = this.Fetch(3123, 1, 1, 1);
            MakeInboundBindingsUseUseQuantizedValues(result.AllEntities);
            WithoutAllPassFilterMarker(result.AllEntities);
            return result;
        }

        private static void WithoutAllPassFilterMarker(IReadOnlyList<EntityBase> entities)
        {
            var q = entities.Where(e => e.QuantisedValues != null).ToList();

            foreach (var i in q)
            {
                // Only items implementing IQuantisedDoubleValue survive from here on, so any other
                // item kinds are dropped whenever a marker is removed.
                var values = i.QuantisedValues.OfType<IQuantisedDoubleValue>().ToList();

                if (!values.Any(v => IsAllPassFilterMarker(v)))
                {
                    continue;
                }

                // The remaining steps are rebuilt as new items with Index renumbered from 0,
                // keeping the raw GarsanixValue and Value. For example, of steps 0, 1 and 2 where
                // 1 is the marker, the other two become 0 and 1.
                i.QuantisedValues = values.Where(v => !IsAllPassFilterMarker(v))
                                          .Select((IQuantisedDoubleValue v, int index) => new DoubleQuantizedItem
                                          {
                                              Index = index,
                                              GarsanixValue = ((IQuantisedItem)v).GarsanixValue,
                                              Value = v.Value,
                                          })
                                          .ToList()
                                          .AsReadOnly();
            }
        }

        /// <summary>
        /// Under any user interface presentation the all-pass item of a quantized sequence needs to be ignored.
        /// </summary>
        private static bool IsAllPassFilterMarker(IQuantisedDoubleValue v)
        {
            return AllPassFilterMarker.Is(v as IQuantisedItem);
        }

        private void MakeInboundBindingsUseUseQuantizedValues(IReadOnlyList<EntityBase> entities)
        {
            // A sequence key of 0 leaves the entity untouched; keys the provider cannot fetch are
            // skipped with no error.
            entities.Where(i => i.QuantisedSequenceKey != 0)
                    .ToList()
                    .ForEach(i =>
                        {
                            IReadOnlyList<IQuantisedItem> seq;

                            if (_quantizedSeqProvider.TryFetch(i.QuantisedSequenceKey, out seq))
                            {
                                // Only inbound bindings that implement the configuration interface
                                // are initialised with the sequence and its key; the others still
                                // get QuantisedValues set below.
                                var copConfig = i.InboundBinding as IConfigureInboundBindQuantizedLookup;

                                if (copConfig != null)
                                {
                                    copConfig.Init(seq, i.QuantisedSequenceKey);
                                }

                                i.QuantisedValues = seq;
                            }
                        });
        }

        [DebuggerDisplay("Chan: {ChannelNumber,nq} Layer: {LayerNumber,nq}  {AllEntities.Count,nq} item(s)   Model: {ModelNumber,nq}/{InterfaceNumber,nq}")]
        private sealed class Result : ILayerModelLayout
        {
            public int ModelNumber { get; internal set; }
            public int InterfaceNumber { get; internal set; }
            public int ChannelNumber { get; internal set; }
            public int LayerNumber { get; internal set; }
            public IReadOnlyList<EntityBase> AllEntities { get; internal set; }

            public IReadOnlyList<EntityBase> NonEqCurveEntities { get; internal set; }

            public IReadOnlyList<EntityGroupBase> EqCurveParameters { get; internal set; }
        }
    }
}
