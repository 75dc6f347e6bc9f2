/*
 * Builds a bulk-update adapter that restores a factory-settings archive onto a destination device.
 * The source device is fetched from the archive through the base restorer. It is narrowed to the
 * direct-copy members for the destination's model and interface. When presets are excluded, both
 * sides lose their preset slot members. Pairs matched by object, method and layer number become
 * ActionItems on the destination's Value property, with a remapped value where the preset-slot
 * table has one.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using Daltetia.Data;

using System.IO;
using LiteDB;

namespace Daltetia.IO.File.Providers
{
    /// <summary>
    /// Registered for factory settings archives (ArchiveContentType.DeviceFactorySettings).
    /// </summary>
    [Export(typeof(IDeviceBulkUpdateAdapterFactoryProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [DeviceBulkUpdateAdapterFactoryProviderMetadata(ArchiveContentType.DeviceFactorySettings)]
    internal sealed class RestoreDeviceFactorySettingsAdapterFactoryLiteDbProvider : ArchiveRestorerLiteDbProviderBase, IDeviceBulkUpdateAdapterFactoryProvider
    {
        private readonly IDeviceFactorySettingsArchiveParseMetadataProvider _deviceMembersProvider;
        private readonly IPresetSlotRemapper _presetSlotRemapper;
        private readonly ISnapshotBlobPresetSlotRemapper _snapshotBlobRemapper;

        [ImportingConstructor]
        public RestoreDeviceFactorySettingsAdapterFactoryLiteDbProvider(
            IDeviceFactorySettingsArchiveParseMetadataProvider deviceMembersProvider,
            ExportFactory<IDataContractSerializerEntityTypesProvider> typesProviderFactory,
            IPresetSlotRemapper presetSlotRemapper,
            ISnapshotBlobPresetSlotRemapper snapshotBlobRemapper)
            : base(typesProviderFactory)
        {
            _deviceMembersProvider = deviceMembersProvider;
            _presetSlotRemapper = presetSlotRemapper;
            _snapshotBlobRemapper = snapshotBlobRemapper;
        }

        public IDeviceBulkUpdateAdapter Create(
            IArchiveProvider archive,
            IDevice destinationDevice,
            bool includePresets)
        {
            // DbProvider lives in the base class and is set before FetchSourceDevice runs. The
            // cast throws InvalidCastException for an archive that is not the LiteDB type.
            DbProvider = (DeviceStateArchiveLiteDbProvider)archive;

            var sourceInfoItem = DbProvider.SourceDeviceCollection.FindById(1);

            var sourceDevice = FetchSourceDevice();

            var deviceMembers = _deviceMembersProvider
                .Fetch(destinationDevice.DeviceInfo.ModelNo, destinationDevice.DeviceInfo.InterfaceNo);


            // An inner join on the object, method and layer triple. Unlisted source entities are
            // dropped, and a triple listed twice gives duplicates.
            var effectiveSrcEntities = sourceDevice.AllEntities
                .Join(deviceMembers.DirectCopyMembers,
                    d => new { d.ObjectNumber, d.MethodNumber, d.LayerNumber },
                    c => new { c.ObjectNumber, c.MethodNumber, c.LayerNumber },
                    (d, c) => d)
                .ToList();

            var effectiveDestEntities = destinationDevice.Layout.AllEntities.ToList();
            // These stay null when presets are included; they are read only inside the exclusion
            // branch.
            List<EntityBase> sourcePresetSlotMembers = null;
            List<EntityBase> destinationPresetSlotMembers = null;
            if (!includePresets)
            {
                sourcePresetSlotMembers = GetPresetSlotMembers(sourceDevice.AllEntities);
                // Except is a set operation. Besides removing the preset slot members, it drops
                // repeats, so duplicates from the join survive only once.
                effectiveSrcEntities = effectiveSrcEntities.Except(sourcePresetSlotMembers).ToList();

                // The destination side is filtered as well, so a preset member on either side
                // finds no partner and gets no action item.
                destinationPresetSlotMembers = GetPresetSlotMembers(destinationDevice.Layout.AllEntities);
                effectiveDestEntities = effectiveDestEntities.Except(destinationPresetSlotMembers).ToList();
            }

            var matchedPairs = effectiveDestEntities.Join(
                    effectiveSrcEntities,
                    d => new { d.ObjectNumber, d.MethodNumber, d.LayerNumber },
                    s => new { s.ObjectNumber, s.MethodNumber, s.LayerNumber },
                    (d, s) => new { Destination = d, Source = s })
                .ToList();

            // The table is empty when presets are included. Otherwise it is built from the
            // filtered source entities, the full source list and the destination device.
            var presetRemap = includePresets
                ? PresetSlotRemapTable.Empty
                : PresetSlotRemapTable.Build(
                    effectiveSrcEntities,
                    sourceDevice.AllEntities,
                    destinationDevice,
                    _presetSlotRemapper,
                    _snapshotBlobRemapper);

            var actionItems = new List<ActionItem>();
            foreach (var entityPair in matchedPairs)
            {
                var destinationType = entityPair.Destination.GetType();
                // Value is resolved by name on the destination entity's runtime type.
                var destinationProperty = entityPair.Destination.GetType().GetProperty("Value");
                var destinationEntity = entityPair.Destination;

                var item = new ActionItem
                {
                    Property = destinationProperty,
                    Source = entityPair.Source,
                    Target = destinationEntity
                };

                object remapped;
                // A pair gets HasRemappedValue only when the table holds an entry for its source
                // entity.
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
