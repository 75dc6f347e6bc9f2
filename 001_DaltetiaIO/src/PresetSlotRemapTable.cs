/*
 * Precomputes remapped values for the preset slot numbers and snapshot blobs among entities being
 * copied to a destination device. Build runs the matching remapper once per entity and stores each
 * result keyed by the source entity. TryGetRemappedValue then answers lookups from those stored
 * results. The private constructor means instances come only from Build or from the shared Empty
 * table.
 */
using System.Collections.Generic;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.IO
{
    public sealed class PresetSlotRemapTable
    {
        /// <summary>
        /// Shared table with no entries, on which every lookup returns false.
        /// </summary>
        public static readonly PresetSlotRemapTable Empty = new PresetSlotRemapTable(
            new Dictionary<EntityBase, int>(),
            new Dictionary<EntityBase, byte[]>());

        private readonly Dictionary<EntityBase, int> _presetSlots;
        private readonly Dictionary<EntityBase, byte[]> _snapshotBlobs;

        private PresetSlotRemapTable(
            Dictionary<EntityBase, int> presetSlots,
            Dictionary<EntityBase, byte[]> snapshotBlobs)
        {
            _presetSlots = presetSlots;
            _snapshotBlobs = snapshotBlobs;
        }

        public static PresetSlotRemapTable Build(
            IEnumerable<EntityBase> entitiesToCopy,
            IReadOnlyCollection<EntityBase> sourceEntities,
            IDevice destinationDevice,
            IPresetSlotRemapper presetSlotRemapper,
            ISnapshotBlobPresetSlotRemapper snapshotBlobRemapper)
        {
            var slots = new Dictionary<EntityBase, int>();
            // entitiesToCopy is enumerated twice, once per entity type, so it must yield the same
            // items on each pass. An entity equal to one already stored overwrites the earlier
            // result.
            foreach (var entity in entitiesToCopy.OfType<PresetComponentNumber>())
            {
                slots[entity] = presetSlotRemapper.Remap(entity.Value, sourceEntities, destinationDevice);
            }

            var blobs = new Dictionary<EntityBase, byte[]>();
            // Snapshot blobs are remapped the same way and stored as the returned byte arrays.
            foreach (var entity in entitiesToCopy.OfType<SnapData>())
            {
                blobs[entity] = snapshotBlobRemapper.Remap(entity.Value, sourceEntities, destinationDevice);
            }

            return new PresetSlotRemapTable(slots, blobs);
        }

        public bool TryGetRemappedValue(EntityBase sourceEntity, out object remappedValue)
        {
            // The slot table is checked first. A found slot comes back boxed as an int and a found
            // blob as its byte array; a miss gives null and false.
            if (_presetSlots.TryGetValue(sourceEntity, out var slot))
            {
                remappedValue = slot;
                return true;
            }

            if (_snapshotBlobs.TryGetValue(sourceEntity, out var blob))
            {
                remappedValue = blob;
                return true;
            }

            remappedValue = null;
            return false;
        }
    }
}
