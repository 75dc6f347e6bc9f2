/*
 * Builds the list of value copies that restore a saved session onto a live device and wraps it in
 * a SessionDeviceBulkUpdateProvider that carries them out. Stored entities are first limited to
 * those the destination model's metadata lists as direct-copy members, plus any ControllerData.
 * They are then pruned by the preset, snapshot, network and Dante options. The remaining entities
 * are joined to the destination's entities by object, method and layer number. Each pair whose
 * destination has a Value property becomes an ActionItem, with a precomputed remapped value for
 * preset numbers and snapshot blobs. Nothing is written to the device here.
 */
using Daltetia.Data;
using Daltetia.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;

namespace Daltetia.Cataloguing.Providers
{
    /// <summary>
    /// Represents an IDeviceClone adapter factory
    /// </summary>
    [Export(typeof(ISessionDeviceUpdateFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class RestoreSessionDeviceAdapterFactoryLiteDbProvider : ISessionDeviceUpdateFactory
    {
        private readonly IDataContractSerializerEntityTypesProvider _typesProvider;
        private readonly IDeviceCloneArchiveParseMetadataProvider _deviceCloneMembersProvider;
        private readonly ExportFactory<IRefreshEntitiesProvider> _refreshEntitiesExportFactory;
        private readonly IPresetSlotRemapper _presetSlotRemapper;
        private readonly ISnapshotBlobPresetSlotRemapper _snapshotBlobRemapper;

        [ImportingConstructor]
        internal RestoreSessionDeviceAdapterFactoryLiteDbProvider(IDataContractSerializerEntityTypesProvider typesProvider, IDeviceCloneArchiveParseMetadataProvider deviceCloneMembersProvider, ExportFactory<IRefreshEntitiesProvider> refreshEntitiesExportFactory, IPresetSlotRemapper presetSlotRemapper, ISnapshotBlobPresetSlotRemapper snapshotBlobRemapper)
        {
            _typesProvider = typesProvider;
            _deviceCloneMembersProvider = deviceCloneMembersProvider;
            _refreshEntitiesExportFactory = refreshEntitiesExportFactory;
            _presetSlotRemapper = presetSlotRemapper;
            _snapshotBlobRemapper = snapshotBlobRemapper;
        }

        /// <summary>
        /// Creates a device retrieve adapter.
        /// This adapter is used to set current information of a device with values in a archive
        /// </summary>
        /// <param name="deviceClone">Device clone provided from restore archive</param>
        /// <param name="destinationDevice">Destination device to restore</param>
        /// <returns>A device retrieve adapter</returns>
        public IDeviceBulkUpdateAdapter Create(SessionDevice deviceClone, IO.IDevice destinationDevice, bool includePresets, bool includeSnapshots, bool includeNetworkConfig = false)
        {
            var destinationDeviceEntities = destinationDevice.Layout.AllEntities;
            var deviceCollectionTypes = new HashSet<Type>(_typesProvider.Create());
            // Metadata is looked up by the destination's model and interface number, so the copy
            // list follows the target model.
            var members = _deviceCloneMembersProvider.Fetch(destinationDevice.DeviceInfo.ModelNo, destinationDevice.DeviceInfo.InterfaceNo);
            var clone = deviceClone.DeviceState;

            // Pair the stored entities with the direct-copy members of the destination model.
            var allSourceEntities = clone.AllEntities
                .Join(
                    members.DirectCopyMembers,
                    d => new { d.ObjectNumber, d.MethodNumber, d.LayerNumber },
                    c => new { ObjectNumber = c.ObjectNumber, MethodNumber = c.MethodNumber, LayerNumber = c.LayerNumber },
                    (d, c) => d)
                .ToList();
            // ControllerData entities are added whatever the metadata says. One that also matched
            // the join appears twice in the list.
            allSourceEntities.AddRange(clone.AllEntities.OfType<ControllerData>());

            // Excluded entities are removed before matching, so they never produce an action for
            // the destination.
            if (!includePresets)
            {
                allSourceEntities.RemoveAll(SessionValidationOptions.IsPresetEntity);
            }

            if (!includeSnapshots)
            {
                allSourceEntities.RemoveAll(SessionValidationOptions.IsSnapshotEntity);
            }

            if (!includeNetworkConfig)
            {
                // Network configuration entities stay in the session but are not pushed
                // onto the target unless explicitly requested.
                allSourceEntities.RemoveAll(SessionValidationOptions.IsNetworkConfigEntity);
            }

            // On a target without Dante, both Dante entities and entities whose value depends on
            // Dante are removed.
            if (!destinationDevice.DeviceInfo.IsDanteInstalled)
            {
                allSourceEntities.RemoveAll(SessionValidationOptions.IsDanteEntity);
                allSourceEntities.RemoveAll(SessionValidationOptions.HasDanteDependentValue);
            }

            // Inner join on the composite key. Source entities with no destination counterpart,
            // and destination entities with no source, produce no action. A key that occurs more
            // than once on either side yields one pair per combination.
            var matchedEntityInformation = destinationDeviceEntities.ToList().Join(
                allSourceEntities,
                d => new { d.ObjectNumber, d.MethodNumber, d.LayerNumber },
                s => new { ObjectNumber = s.ObjectNumber, MethodNumber = s.MethodNumber, LayerNumber = s.LayerNumber },
                (d, s) => new { DestinationEntity = d, SourceEntity = s })
                .ToList();

            // Pre-compute remapped preset values and snapshot blobs for relevant entities.
            var remappedPresetValues = new Dictionary<EntityBase, int>();
            // Remap receives the full stored entity list and the destination, not just the
            // filtered set. Results are keyed by the source entity instance, so the lookup below
            // finds them per match.
            foreach (var presetComponentNumber in allSourceEntities.OfType<PresetComponentNumber>())
            {
                remappedPresetValues[presetComponentNumber] = _presetSlotRemapper.Remap(presetComponentNumber.Value, deviceClone.DeviceState.AllEntities, destinationDevice);
            }

            var remappedSnapshotBlobs = new Dictionary<EntityBase, byte[]>();
            foreach (var snapData in allSourceEntities.OfType<SnapData>())
            {
                remappedSnapshotBlobs[snapData] = _snapshotBlobRemapper.Remap(snapData.Value, deviceClone.DeviceState.AllEntities, destinationDevice);
            }

            var sessionActions = new List<ActionItem>();
            foreach (var match in matchedEntityInformation)
            {
                // The PropertyInfo comes from the destination's runtime type and is later used to
                // read the source as well. If the source type lacks that property, the read fails
                // inside Update and is recorded as a failure.
                var property = match.DestinationEntity.GetType().GetProperty("Value");
                if (property is null)
                {
                    continue;
                }

                var destination = match.DestinationEntity;
                var item = new ActionItem()
                {
                    Property = property,
                    Source = match.SourceEntity,
                    Target = destination
                };

                // A remapped value is used at update time in place of reading Source. The preset
                // lookup is tried before the snapshot lookup.
                if (remappedPresetValues.TryGetValue(match.SourceEntity, out var remappedValue))
                {
                    item.RemappedValue = remappedValue;
                    item.HasRemappedValue = true;
                }
                else if (remappedSnapshotBlobs.TryGetValue(match.SourceEntity, out var remappedBlob))
                {
                    item.RemappedValue = remappedBlob;
                    item.HasRemappedValue = true;
                }

                sessionActions.Add(item);
            }

            // The adapter only holds the actions. The device changes only when its Update is
            // called.
            IDeviceBulkUpdateAdapter adapter = new SessionDeviceBulkUpdateProvider(destinationDevice, sessionActions);

            return adapter;
        }
    }
}
