/*
 * Returns a snapshot byte blob with preset slots remapped for the destination device, using the
 * source entities.
 */
using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.IO
{
    public interface ISnapshotBlobPresetSlotRemapper
    {
        byte[] Remap(
            byte[] snapshotBlob,
            IReadOnlyCollection<EntityBase> sourceEntities,
            IDevice destinationDevice);
    }
}
