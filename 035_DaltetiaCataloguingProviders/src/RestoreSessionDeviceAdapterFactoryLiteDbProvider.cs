/*
 * Builds a bulk update adapter that writes a saved device session onto a live destination device.
 * Create keeps only source entities listed as direct-copy members for the destination's model and
 * interface, drops categories the caller excluded or the destination cannot take, then pairs the
 * rest with destination entities by object, method and layer number. Each pair whose destination
 * has a Value property becomes an ActionItem, optionally carrying a substitute value from the
 * preset slot remap table or the route input type remapper. Actions are ordered with route input
 * type selects first and passed to SessionDeviceBulkUpdateProvider.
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
    [Export(typeof(ISessionDeviceUpdateFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    sealed class RestoreSessionDeviceAdapterFactoryLiteDbProvider : ISessionDeviceUpdateFactory
    {
        private readonly IDataContractSerializerEntityTypesProvider _typesProvider;
        private readonly IDeviceCloneArchiveParseMetadataProvider _deviceCloneMembersProvider;
        private readonly ExportFactory<IRefreshEntitiesProvider> _refreshEntitiesExportFactory;
        private readonly IPresetSlotRemapper _presetSlotRemapper;
        private readonly ISnapshotBlobPresetSlotRemapper _snapshotBlobRemapper;
        private readonly IRouteInputTypeSelectRemapper _routeInputTypeSelectRemapper;

        /// <summary>
        /// Stores the six dependencies; all work happens in Create.
        /// </summary>
        [ImportingConstructor]
        internal RestoreSessionDeviceAdapterFactoryLiteDbProvider(
            IDataContractSerializerEntityTypesProvider typesProvider,
            IDeviceCloneArchiveParseMetadataProvider deviceCloneMembersProvider,
            ExportFactory<IRefreshEntitiesProvider> refreshEntitiesExportFactory,
            IPresetSlotRemapper presetSlotRemapper,
            ISnapshotBlobPresetSlotRemapper snapshotBlobRemapper,
            IRouteInputTypeSelectRemapper routeInputTypeSelectRemapper)
        {
            _typesProvider = typesProvider;
            _deviceCloneMembersProvider = deviceCloneMembersProvider;
            _refreshEntitiesExportFactory = refreshEntitiesExportFactory;
            _presetSlotRemapper = presetSlotRemapper;
            _snapshotBlobRemapper = snapshotBlobRemapper;
            _routeInputTypeSelectRemapper = routeInputTypeSelectRemapper;
        }

        public IDeviceBulkUpdateAdapter Create(SessionDevice deviceClone, IDevice destinationDevice, bool includePresets, bool includeSnapshots, bool includeNetworkConfig = false)
        {
            var destinationEntities = destinationDevice.Layout.AllEntities;
            var entityTypes = new HashSet<Type>(_typesProvider.Create());
            // Metadata is looked up by the destination's model and interface, not the saved
            // device's, so saved members the destination does not list are dropped.
            var metadata = _deviceCloneMembersProvider.Fetch(destinationDevice.DeviceInfo.ModelNo, destinationDevice.DeviceInfo.InterfaceNo);
            var deviceState = deviceClone.DeviceState;

            // The join yields one source entity per matching direct-copy member, keyed on object,
            // method and layer numbers; source entities with no match are dropped.
            var sourceEntities = deviceState.AllEntities
                .Join(metadata.DirectCopyMembers,
                    d => new { d.ObjectNumber, d.MethodNumber, d.LayerNumber },
                    c => new { c.ObjectNumber, c.MethodNumber, c.LayerNumber },
                    (d, c) => d)
                .ToList();

            // Group entities are always removed; presets, snapshots and network configuration are
            // removed unless the caller asks for them, and network configuration is left out by
            // default.
            sourceEntities.RemoveAll(SessionValidationOptions.IsGroupEntity);
            if (!includePresets)
                sourceEntities.RemoveAll(SessionValidationOptions.IsPresetEntity);
            if (!includeSnapshots)
                sourceEntities.RemoveAll(SessionValidationOptions.IsSnapshotEntity);
            if (!includeNetworkConfig)
                sourceEntities.RemoveAll(SessionValidationOptions.IsNetworkConfigEntity);
            // When the destination reports that add-on as not installed, its entities and any
            // entity whose value depends on it are removed, so no action writes them.
            if (!destinationDevice.DeviceInfo.IsDanteInstalled)
            {
                sourceEntities.RemoveAll(SessionValidationOptions.IsDanteEntity);
                sourceEntities.RemoveAll(SessionValidationOptions.HasDanteDependentValue);
            }

            // The destination list is the outer side, so pairs follow destination order, and a
            // destination entity matching several source entities gets one pair per match.
            var pairs = destinationEntities.ToList()
                .Join(sourceEntities,
                    d => new { d.ObjectNumber, d.MethodNumber, d.LayerNumber },
                    s => new { s.ObjectNumber, s.MethodNumber, s.LayerNumber },
                    (d, s) => new { DestinationEntity = d, SourceEntity = s })
                .ToList();

            // The remap table is built only when presets are excluded; with presets included the
            // empty table remaps nothing. Build receives the filtered sources, every saved entity
            // and the destination to derive replacement values.
            var presetRemap = includePresets
                ? PresetSlotRemapTable.Empty
                : PresetSlotRemapTable.Build(sourceEntities, deviceState.AllEntities, destinationDevice, _presetSlotRemapper, _snapshotBlobRemapper);

            // Keyed by entity reference, so the lookup below matches only the same source objects;
            // each remap reads the full saved entity set, not just the filtered list.
            var routeInputRemaps = new Dictionary<EntityBase, int>();
            foreach (var routeInput in sourceEntities.OfType<RouteInputTypeSelect>())
            {
                routeInputRemaps[routeInput] = _routeInputTypeSelectRemapper.Remap(routeInput, deviceState.AllEntities);
            }

            var actions = new List<ActionItem>();
            foreach (var pair in pairs)
            {
                // Destination entities without a public Value property are skipped and get no
                // action.
                var property = pair.DestinationEntity.GetType().GetProperty("Value");
                if (property == null)
                    continue;

                var action = new ActionItem
                {
                    Property = property,
                    Source = pair.SourceEntity,
                    Target = pair.DestinationEntity,
                };
                // A preset slot remap takes precedence; the route input remap is used only when
                // the preset table has no entry for this source entity.
                if (presetRemap.TryGetRemappedValue(pair.SourceEntity, out object remappedValue))
                {
                    action.RemappedValue = remappedValue;
                    action.HasRemappedValue = true;
                }
                else if (routeInputRemaps.TryGetValue(pair.SourceEntity, out var routeInputType))
                {
                    action.RemappedValue = routeInputType;
                    action.HasRemappedValue = true;
                }
                actions.Add(action);
            }

            // OrderBy is a stable sort, so route input type selects move to the front while all
            // other actions keep their pair order.
            actions = actions
                .OrderBy(a => a.Target is RouteInputTypeSelect ? 0 : 1)
                .ToList();

            // The adapter receives the destination device and the ordered actions; the values are
            // written when the adapter runs, not here.
            return new SessionDeviceBulkUpdateProvider(destinationDevice, actions);
        }
    }
}
