/*
 * Builds a bulk update adapter that copies values from a stored device clone onto a live
 * destination device. Create keeps the source entities that the destination model lists as
 * direct-copy members and optionally drops preset entities. It then pairs the rest with
 * destination entities by object, method and layer number and schedules one Value-property copy
 * per pair. The returned adapter changes nothing until its Update is called.
 */
namespace Daltetia.Cataloguing.Providers
{
    using Daltetia.Cataloguing;
    using Daltetia.Data;
    using Daltetia.IO;
    using Daltetia.Security;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;
    using System.Security;

    [Export(typeof(IDeviceSessionUpdateAdapterFactoryProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class RestoreSessionDeviceCloneAdapterFactoryLiteDbProvider : IDeviceSessionUpdateAdapterFactoryProvider
    {
        [Import]
        internal IDataContractSerializerEntityTypesProvider _typesProvider;
        [Import]
        internal IDeviceCloneArchiveParseMetadataProvider _deviceCloneMembersProvider;
        [Import]
        internal ExportFactory<IRefreshEntitiesProvider> _refreshEntitiesExportFactory;

        public IDeviceBulkUpdateAdapter Create(SessionDeviceClone deviceClone, IDevice destinationDevice, bool includePresets)
        {
            var destinationEntities = destinationDevice.Layout.AllEntities;
            HashSet<Type> entityTypes = new HashSet<Type>(_typesProvider.Create());
            // The copy rules come from the destination's model and interface numbers, not the
            // source's, so the destination decides which members are transferred.
            DeviceCloneArchiveParseMetadata metadata = _deviceCloneMembersProvider.Fetch(destinationDevice.DeviceInfo.ModelNo, destinationDevice.DeviceInfo.InterfaceNo);
            DeviceSessionState sourceDeviceState = deviceClone.DeviceState;

            // Joins on the (ObjectNumber, MethodNumber, LayerNumber) triple, so a source entity
            // (5, 2, 0) is kept only if the metadata lists (5, 2, 0). A source entity that matches
            // two metadata members appears twice in the result.
            var filteredSourceEntityValues = (from d in sourceDeviceState.AllEntities
                                              join c in metadata.DirectCopyMembers
                                              on new
                                              {
                                                  d.ObjectNumber,
                                                  d.MethodNumber,
                                                  d.LayerNumber
                                              }
                                              equals new
                                              {
                                                  c.ObjectNumber,
                                                  c.MethodNumber,
                                                  c.LayerNumber
                                              }
                                              select d).ToList();

            // Without presets, every ProgData, ProgName and ProgFlags entity is removed before
            // pairing, so the destination's presets keep their current values.
            if (!includePresets)
            {
                Dictionary<EntityBase, EntityBase> itemsToRemove = new Dictionary<EntityBase, EntityBase>();
                foreach (var item in filteredSourceEntityValues.OfType<ProgData>())
                {
                    itemsToRemove[item] = item;
                }

                foreach (var item in filteredSourceEntityValues.OfType<ProgName>())
                {
                    itemsToRemove[item] = item;
                }

                foreach (var item in filteredSourceEntityValues.OfType<ProgFlags>())
                {
                    itemsToRemove[item] = item;
                }
                // RemoveAll drops every occurrence of a marked entity, including duplicates
                // produced by the join above.
                filteredSourceEntityValues.RemoveAll(item => itemsToRemove.ContainsKey(item));
            }

            // Destination entities with no source partner stay out of the schedule and keep their
            // values, and source entities with no destination partner are discarded.
            var updateSchedule = (from d in destinationEntities.ToList()
                                  join s in filteredSourceEntityValues
                                  on new
                                  {
                                      d.ObjectNumber,
                                      d.MethodNumber,
                                      d.LayerNumber
                                  }
                                  equals new
                                  {
                                      s.ObjectNumber,
                                      s.MethodNumber,
                                      s.LayerNumber
                                  }
                                  select new
                                  {
                                      DestinationEntity = d,
                                      SourceEntity = s
                                  }).ToList();
            List<ActionItem> valueUpdateItems = new List<ActionItem>();
            foreach (var item in updateSchedule)
            {
                global::System.Type entityType = item.DestinationEntity.GetType();
                // Value is looked up on the destination's runtime type, and Update later reads the
                // source through the same PropertyInfo. If the source's type does not declare that
                // property, GetValue fails during Update and the pair is recorded as failed.
                global::System.Reflection.PropertyInfo property = item.DestinationEntity.GetType().GetProperty("Value");
                var targetEntity = item.DestinationEntity;
                valueUpdateItems.Add(new ActionItem()
                {
                    Property = property,
                    Source = item.SourceEntity,
                    Target = targetEntity
                });
            }

            var restoreSessionAdapter = new SessionDeviceBulkUpdateAdapter(destinationDevice, valueUpdateItems);
            return restoreSessionAdapter;
        }
    }
}
