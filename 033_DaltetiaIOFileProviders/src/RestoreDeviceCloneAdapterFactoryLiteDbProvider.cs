/*
 * Builds a bulk-update adapter that restores a device-clone archive onto a destination device. The
 * stored DeviceState is downloaded from the archive's LiteDB file storage and deserialized. It is
 * then narrowed to the direct-copy members listed for the destination's model and interface. When
 * presets are excluded, ProgData, ProgName and ProgFlags entities are also removed. The remaining
 * source entities are paired with destination layout entities by object, method and layer number,
 * and each pair becomes an ActionItem on the destination's Value property.
 */
using LiteDB;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.IO.File.Providers.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Daltetia.IO.File.Providers
{
    /// <summary>
    /// Registered for device clone archives (ArchiveContentType.DeviceClone).
    /// </summary>
    [Export(typeof(IDeviceBulkUpdateAdapterFactoryProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [DeviceBulkUpdateAdapterFactoryProviderMetadata(ArchiveContentType.DeviceClone)]
    internal sealed class RestoreDeviceCloneAdapterFactoryLiteDbProvider : IDeviceBulkUpdateAdapterFactoryProvider
    {
        private readonly ExportFactory<IDataContractSerializerEntityTypesProvider> _typesProviderFactory;
        private readonly IDeviceCloneArchiveParseMetadataProvider _deviceCloneMembersProvider;
        private readonly IPresetSlotRemapper _presetSlotRemapper;
        private readonly ISnapshotBlobPresetSlotRemapper _snapshotBlobRemapper;

        [ImportingConstructor]
        public RestoreDeviceCloneAdapterFactoryLiteDbProvider(
            ExportFactory<IDataContractSerializerEntityTypesProvider> typesProviderFactory,
            IDeviceCloneArchiveParseMetadataProvider deviceCloneMembersProvider,
            IPresetSlotRemapper presetSlotRemapper,
            ISnapshotBlobPresetSlotRemapper snapshotBlobRemapper)
        {
            _typesProviderFactory = typesProviderFactory;
            _deviceCloneMembersProvider = deviceCloneMembersProvider;
            _presetSlotRemapper = presetSlotRemapper;
            _snapshotBlobRemapper = snapshotBlobRemapper;
        }

        public IDeviceBulkUpdateAdapter Create(
            IArchiveProvider archive,
            IDevice destinationDevice,
            bool includePresets)
        {
            var deviceLayout = destinationDevice.Layout.AllEntities;

            // Read the stored device state from the archive database and deserialize it with the known entity types
            DeviceState state;

            // The cast throws InvalidCastException for any archive that is not the LiteDB archive
            // type.
            var _type = (DeviceStateArchiveLiteDbProvider)archive;
            {

                var sourceInfoItem = _type.SourceDeviceCollection.FindById(1);

                using (MemoryStream memStream = new MemoryStream())
                {
                    using (var export = _typesProviderFactory.CreateExport())
                    {
                        // Known types come from a fresh export on each call and let the serializer
                        // resolve the concrete entity types in the stored graph.
                        var deviceStateKnownTypes = new HashSet<Type>(export.Value.Create());
                        _type.DB.FileStorage.Download(Resources.EntireDeviceStateArchiveResourceName, memStream);

                        // Download leaves the stream at its end. Without this rewind, ReadObject
                        // would start reading at the end of the stream.
                        memStream.Position = 0L;

                        // The arguments are the known types, no limit on object count, extension
                        // data kept, object references preserved so shared instances in the stored
                        // graph stay shared, and no surrogate.
                        var serializer = new DataContractSerializer(
                            typeof(DeviceState),
                            deviceStateKnownTypes,
                            int.MaxValue,
                            false,
                            true, null);

                        try
                        {
                            // A read failure is wrapped in an InvalidOperationException that names
                            // the archive's file path.
                            state = (DeviceState)serializer.ReadObject(memStream);
                        }
                        catch (Exception ex)
                        {
                            throw new InvalidOperationException("Open closed principle violated in [" + archive.FilePath + "]", ex);
                        }
                    }
                }
            }


            var cloneMembers = _deviceCloneMembersProvider
                .Fetch(destinationDevice.DeviceInfo.ModelNo, destinationDevice.DeviceInfo.InterfaceNo);

            // An inner join on the object, method and layer triple. Source entities not listed as
            // direct-copy members are dropped, and a triple listed twice yields the entity twice.
            var effectiveSrcEntities = state.AllEntities
                .Join(cloneMembers.DirectCopyMembers,
                    d => new { d.ObjectNumber, d.MethodNumber, d.LayerNumber },
                    c => new { c.ObjectNumber, c.MethodNumber, c.LayerNumber },
                    (d, c) => d)
                .ToList();

            if (!includePresets)
            {
                // Used as a set. Assigning through the indexer means an entity matched by more
                // than one of the type filters does not throw.
                var itemsToRemove = new Dictionary<EntityBase, EntityBase>();

                foreach (var item in effectiveSrcEntities.OfType<ProgData>()) itemsToRemove[item] = item;
                foreach (var item in effectiveSrcEntities.OfType<ProgName>()) itemsToRemove[item] = item;
                foreach (var item in effectiveSrcEntities.OfType<ProgFlags>()) itemsToRemove[item] = item;

                effectiveSrcEntities.RemoveAll(item => itemsToRemove.ContainsKey(item));
            }

            // Destination entities with no matching source triple get no action item. Preset
            // entities are removed only from the source side here.
            var matchedPairs = deviceLayout.ToList()
                .Join(
                    effectiveSrcEntities,
                    d => new { d.ObjectNumber, d.MethodNumber, d.LayerNumber },
                    s => new { s.ObjectNumber, s.MethodNumber, s.LayerNumber },
                    (d, s) => new { Destination = d, Source = s })
                .ToList();

            // When presets are included, no remapping applies. Otherwise the table is built from
            // the kept source entities, the full stored entity list and the destination device.
            var presetRemap = includePresets
                ? PresetSlotRemapTable.Empty
                : PresetSlotRemapTable.Build(
                    effectiveSrcEntities,
                    state.AllEntities,
                    destinationDevice,
                    _presetSlotRemapper,
                    _snapshotBlobRemapper);

            var actionItems = new List<ActionItem>();
            foreach (var entityPair in matchedPairs)
            {
                var destinationType = entityPair.Destination.GetType();
                // Value is looked up by name on each destination's runtime type, so the concrete
                // entity class decides which setter is used.
                var destinationProperty = entityPair.Destination.GetType().GetProperty("Value");
                var destinationEntity = entityPair.Destination;

                var item = new ActionItem
                {
                    Property = destinationProperty,
                    Source = entityPair.Source,
                    Target = destinationEntity
                };

                object remapped;
                // Only sources found in the remap table get HasRemappedValue; the others carry
                // just the source entity.
                if (presetRemap.TryGetRemappedValue(entityPair.Source, out remapped))
                {
                    item.RemappedValue = remapped;
                    item.HasRemappedValue = true;
                }

                actionItems.Add(item);
            }

            return new DeviceBulkUpdateAdapter(destinationDevice, actionItems);
        }
    }
}
