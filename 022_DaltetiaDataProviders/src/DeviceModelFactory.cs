/*
 * Builds the full in-memory layout of one device model and interface, and serves its interface
 * info and legal value ranges. Create first checks the pair against the master list, then turns a
 * gzip-compressed DataContract resource into entities. The decompressed bytes are cached in a
 * static dictionary shared by all instances, but each call deserializes fresh entity objects.
 * CreateCore feeds those entities, the logical map and the supported filters through short-lived
 * input, output, preset and filter factory parts to fill a DeviceModelLayout. When a Dante card is
 * present, missing input channels are padded with synthetic direct Dante channels up to the output
 * count.
 */
using Daltetia.Diagnostics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;

namespace Daltetia.Data.Providers {
    /// <summary>
    /// A composite provider of a deserialized DeviceInterface and Ranges.
    /// </summary>
    [Export(typeof(IDeviceModelFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DeviceModelFactory : IDeviceModelFactory {
        private readonly ResourcesProvider _resources;
        private readonly ExportFactory<OutputDspModelFactory> _outputDspModelFactory;
        private readonly ExportFactory<InputDspModelFactory> _inputDspModelFactory;

        private readonly DeviceLogicalMapProvider _logicalMaps;

        /// <summary>
        /// Keyed by CreateTaskKey and holding decompressed but still serialized bytes, so callers
        /// never share live objects. Entries are never removed, so each pair read stays in memory
        /// for the process lifetime.
        /// </summary>
        private static readonly ConcurrentDictionary<int, byte[]> _decompressedBytesCache =
            new ConcurrentDictionary<int, byte[]>();

        private readonly IQuantisedSequenceProvider _quantizedSeqProvider;
        private readonly ExportFactory<FetchDeviceFiltersProvider> _filtersFactory;
        private readonly ExportFactory<PresetsModelFactory> _presetsModelFactory;

        [ImportingConstructor]
        public DeviceModelFactory(ResourcesProvider resources,
                                  ExportFactory<OutputDspModelFactory> outputDspModelFactory,
                                  ExportFactory<InputDspModelFactory> inputDspModelFactory,
                                  DeviceLogicalMapProvider logicalMaps,
                                  IQuantisedSequenceProvider quantizedSeqProvider,
                                  ExportFactory<FetchDeviceFiltersProvider> filtersFactory,
                                  ExportFactory<PresetsModelFactory> presetsModelFactory
            ) {
            _resources = resources;
            _outputDspModelFactory = outputDspModelFactory;
            _inputDspModelFactory = inputDspModelFactory;

            _logicalMaps = logicalMaps;
            _quantizedSeqProvider = quantizedSeqProvider;
            _filtersFactory = filtersFactory;
            _presetsModelFactory = presetsModelFactory;
        }

        /// <summary>
        /// A composition of all the individual device models.
        /// </summary>
        public IDeviceModelLayout Create(int modelNumber, int interfaceNumber, bool danteCardInstalled)
        {
            // Throws DeviceNotSupportedException before any layout work if the pair is not in the
            // master list.
            List<EntityBase> entities = FetchEntities(modelNumber, interfaceNumber);
            return CreateCore(modelNumber, interfaceNumber, danteCardInstalled, entities);
        }

        /// <summary>
        /// Each export context creates its part on demand and disposes it at the end of its using
        /// block, so all four factory parts live only for this one call.
        /// </summary>
        private IDeviceModelLayout CreateCore(int modelNumber, int interfaceNumber, bool danteCardInstalled, List<EntityBase> entities) {
            var ogp = new EntitiesParserProvider(entities);
            DeviceLogicalMap logicalMap = _logicalMaps.Fetch(modelNumber, interfaceNumber);

            using (ExportLifetimeContext<FetchDeviceFiltersProvider> ctx = _filtersFactory.CreateExport()) {
                using (ExportLifetimeContext<InputDspModelFactory> inputCtx = _inputDspModelFactory.CreateExport()) {
                    using (ExportLifetimeContext<OutputDspModelFactory> outputCtx = _outputDspModelFactory.CreateExport()) {
                        using (ExportLifetimeContext<PresetsModelFactory> presetsCtx = _presetsModelFactory.CreateExport()) {
                            DeviceSupportedFilters filters = ctx.Value.Fetch(modelNumber, interfaceNumber);
                            IInterfaceInfo iface = FetchInterfaceInfo(modelNumber, interfaceNumber);
                            var inputChannels = inputCtx.Value.CreateDsps(logicalMap, ogp, filters.InputHighPass);
                            // NonChannelItems from the logical map selects the device-wide
                            // entities; the name and rack properties below are taken from this
                            // subset.
                            ReadOnlyCollection<EntityBase> uncategorized = ogp.Select(logicalMap.NonChannelItems).AsReadOnly();

                            // Single requires exactly one DevName among the uncategorized entities
                            // and throws otherwise; rack location and position may be absent but
                            // not duplicated.
                            var ret = new DeviceModelLayout {
                                InterfaceInfo = iface,
                                AllEntities = entities.AsReadOnly(),
                                PhysicalInputChannels = inputCtx.Value.CreatePhysicalInputs(logicalMap, ogp),
                                UncategorizedEntities = uncategorized,
                                Presets = presetsCtx.Value.Create(logicalMap, ogp),
                                DeviceName = uncategorized.OfType<DevName>().Single(),
                                RackLocation = uncategorized.OfType<DeviceIdRackLocation>().SingleOrDefault(),
                                RackPosition = uncategorized.OfType<DeviceIdRackPosition>().SingleOrDefault()
                            };

                            // Output creation receives the partly filled layout, so the properties
                            // set above must be assigned before this call.
                            List<OutputDspModel> outputChannels = outputCtx.Value.Create(ret, logicalMap, ogp, filters.XOverHighPass, filters.XOverLowPass);
                            ret.OutputDsps = outputChannels.AsReadOnly();
                            // Without a Dante card, or when counts already match, the input list
                            // is used as is. With a card and unequal counts, extra Dante channels
                            // are appended, and more inputs than outputs throws ArgumentException
                            // inside TryCreateDirectDanteChannels.
                            if (danteCardInstalled && (outputChannels.Count != inputChannels.Count)) {
                                List<DirectDanteInputChannelModel> danteExtraChannels;
                                if (TryCreateDirectDanteChannels(inputChannels, outputChannels, out danteExtraChannels)) {
                                    // Union also drops duplicate entries under the channels'
                                    // equality.
                                    ret.InputChannels = inputChannels.Union(danteExtraChannels.OfType<IInputChannel>()).ToList().AsReadOnly();
                                }
                            } else {
                                ret.InputChannels = inputChannels.AsReadOnly();
                            }

                            return ret;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one synthetic input for each output beyond the input count, numbered on from the
        /// highest existing input channel. Example: inputs 1 to 4 and six outputs give a difference
        /// of 2, so channels 5 and 6 are added with DeviceChannelNo 4 and 5 and logical names "5"
        /// and "6". Returns false with a null list when counts are equal. Max throws
        /// InvalidOperationException if inputs is empty.
        /// </summary>
        private bool TryCreateDirectDanteChannels(List<InputDspModel> inputs, List<OutputDspModel> outputs, out List<DirectDanteInputChannelModel> danteChannels) {
            int numOutputs = outputs.Count;
            int numInputs = inputs.Count;
            int difference = numOutputs - numInputs;

            if (difference < 0) {
                ArgumentException ex = new ArgumentException(Properties.Resources.MoreInputChannelsThanOutputChannelsExMsg);
                ex.Data[Properties.Resources.OutputChannelCountDataKey] = numOutputs;
                ex.Data[Properties.Resources.InputChannelCountDataKey] = numInputs;
                throw ex;
            } else if (difference == 0) {
                danteChannels = null;
                return false;
            }

            danteChannels = new List<DirectDanteInputChannelModel>();
            int newChannelNo = 1 + inputs.Max(i => i.ChannelNo);
            while (difference > 0) {
                // DeviceChannelNo is zero-based while ChannelNo is one-based; each channel gets a
                // new random Guid, so ids differ between Create calls.
                danteChannels.Add(new DirectDanteInputChannelModel {
                    ChannelNo = newChannelNo,
                    Description = String.Format(Properties.Resources.DanteChannelDescriptionFmt, newChannelNo),
                    Id = Guid.NewGuid(),
                    LogicalName = String.Format("{0}", newChannelNo),
                    DeviceChannelNo = newChannelNo - 1,
                });

                newChannelNo++;
                difference--;
            }

            return true;
        }

        /// <summary>
        /// Applies the same master-list check as FetchEntityValueLimits; the returned list comes
        /// from a fresh deserialization on every call.
        /// </summary>
        internal List<EntityBase> FetchEntities(int modelNumber, int interfaceNumber) {
            bool isSupportedDevice = _resources.DeviceMasterList.Any(i => i.ModelNumber == modelNumber && i.InterfaceNumber == interfaceNumber);
            if (!isSupportedDevice) {
                var ex = new DeviceNotSupportedException();
                ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                throw ex;
            }

            return UnzipEntities(modelNumber, interfaceNumber);
        }

        private static int CreateTaskKey(int modelNumber, int interfaceNumber) {
            // Packs the model into the upper 16 bits and the interface into the lower ones: model
            // 3, interface 2 gives 196608 | 2 = 196610. Pairs stay distinct while interfaceNumber
            // is within 0 to 65535.
            int ret = (modelNumber << 0x10) | interfaceNumber;
            System.Diagnostics.Debug.Print("model: {0}, interface: {1} HK: {2}", modelNumber, interfaceNumber, ret);
            return ret;
        }

        private List<EntityBase> UnzipEntities(int modelNumber, int interfaceNumber) {
            int key = CreateTaskKey(modelNumber, interfaceNumber);

            // GetOrAdd may run the loader more than once when threads race on a new key, but only
            // one byte array is stored and returned to all of them.
            var bytes = _decompressedBytesCache.GetOrAdd(
                key,
                (_) => LoadAndDecompressEntityBytes(modelNumber, interfaceNumber));

            DeviceInterface deviceInterface;
            using (var bag = new MemoryStream(bytes, false)) {
                // Known types come from _resources.TypeList so derived entity types resolve; the
                // graph size limit is int.MaxValue, unknown extension data is ignored and object
                // references are not preserved.
                var serializer = new DataContractSerializer(typeof(DeviceInterface), _resources.TypeList, int.MaxValue, true, false, null);
                deviceInterface = (DeviceInterface)serializer.ReadObject(bag);
            }

            // sanity checks
            if (deviceInterface.InterfaceNumber != interfaceNumber || deviceInterface.ModelNumber != modelNumber) {
                var ex = new SerializationException();
                ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                throw ex;
            }
            
            // Entities of these meter types get no quantised lookup table even when they carry a
            // sequence key.
            var meteredValues = new List<Type> {
                typeof(MeterLevel),
                typeof(AmpProtectionGainReduction),
                typeof(DriverProtect),
                typeof(LimitThermalGainReduction),
                typeof(LimitExcursionGainReduction)
            };

            // A QuantisedSequenceKey of zero means the entity has no lookup table.
            List<EntityBase> sqs = deviceInterface.Entities.Where(i => 
                i.QuantisedSequenceKey != 0 && !meteredValues.Contains(i.GetType())
            ).ToList();


            sqs.ForEach(i => {
                IReadOnlyList<IQuantisedItem> lookUpTable;
                // Keys unknown to the provider are skipped silently, leaving QuantisedValues and
                // the binding untouched. When found, an inbound binding that supports quantised
                // lookup is initialised with the same table assigned to the entity.
                if (_quantizedSeqProvider.TryFetch(i.QuantisedSequenceKey, out lookUpTable)) {
                    var binding = i.InboundBinding as IConfigureInboundBindQuantizedLookup;
                    if (binding != null) binding.Init(lookUpTable, i.QuantisedSequenceKey);
                    i.QuantisedValues = lookUpTable;
                }
            });


            return deviceInterface.Entities;
        }

        /// <summary>
        /// Reads the resource named device.{model}.{interface}.gz through ResourcesProvider and
        /// returns its full decompressed content; a null stream becomes ResourceException with both
        /// numbers attached.
        /// </summary>
        private byte[] LoadAndDecompressEntityBytes(int modelNumber, int interfaceNumber) {
            var resKey = String.Format("device.{0}.{1}.gz", modelNumber, interfaceNumber);

            Stream compressedBytes = _resources.Fetch(resKey);
            if (null == compressedBytes) {
                var ex = new ResourceException(Properties.Resources.DeviceEntitiesMissingExMsg);
                ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                throw ex;
            }

            using (compressedBytes) {
                using (var gz = new GZipStream(compressedBytes, CompressionMode.Decompress)) {
                    using (var ubf = new MemoryStream()) {
                        gz.CopyTo(ubf);
                        return ubf.ToArray();
                    }
                }
            }
        }

        public IEnumerable<IInterfaceInfo> FetchAllInterfaceInfo() {
            // Lazily projects every master-list entry through Clone, once per enumeration.
            return _resources.DeviceMasterList.Select(i => (IInterfaceInfo)i.Clone());
        }

        public IInterfaceInfo FetchInterfaceInfo(int modelNumber, int interfaceNumber) {
            // First throws InvalidOperationException when the pair is absent, unlike the
            // DeviceNotSupportedException raised by the other lookups.
            InterfaceInfo match = _resources.DeviceMasterList.First(i => i.ModelNumber == modelNumber && i.InterfaceNumber == interfaceNumber);
            return (IInterfaceInfo)match.Clone();
        }

        /// <summary>
        /// Reads device.entity.ranges.{model}.{interface}.gz as XML, checks that its embedded model
        /// and interface match the request, and returns its EntityRanges. Unsupported pairs,
        /// missing resources and mismatches each throw as in entity loading.
        /// </summary>
        public IEnumerable<EntityLegalRange> FetchEntityValueLimits(int modelNumber, int interfaceNumber) {
            bool isSupportedDevice = _resources.DeviceMasterList.Any(i => i.ModelNumber == modelNumber && i.InterfaceNumber == interfaceNumber);
            if (!isSupportedDevice) {
                var ex = new DeviceNotSupportedException();
                ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                throw ex;
            }

            var resKey = String.Format("device.entity.ranges.{0}.{1}.gz", modelNumber, interfaceNumber);
            Stream compressedBytes = _resources.Fetch(resKey);
            if (null == compressedBytes) {
                var ex = new ResourceException(Properties.Resources.DeviceEntitiesRangeMissingExMsg);
                ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                throw ex;
            }

            using (compressedBytes) {
                using (var gz = new GZipStream(compressedBytes, CompressionMode.Decompress)) {
                    var ret = Xml.XmlFile.Deserialize<EntityValueLimits>(gz);
                    if (ret.InterfaceNumber != interfaceNumber || ret.ModelNumber != modelNumber) {
                        var ex = new SerializationException();
                        ex.Data[Properties.Resources.ModelNumberDataKey] = modelNumber;
                        ex.Data[Properties.Resources.InterfaceNumberDataKey] = interfaceNumber;
                        throw ex;
                    }

                    return ret.EntityRanges;
                }
            }
        }
    }
}
