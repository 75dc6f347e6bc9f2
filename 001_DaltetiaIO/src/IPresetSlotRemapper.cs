/*
 * Maps a source preset slot number to a destination device slot, given the source entities.
 */
using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.IO
{
    public interface IPresetSlotRemapper
    {
        int Remap(
            int sourceSlotNumber,
            IReadOnlyCollection<EntityBase> sourceEntities,
            IDevice destinationDevice);
    }
}
