/*
 * Creates an entity synchroniser for the given entities, bounded by a timeout period.
 */
using System.Collections.Generic;
using Daltetia.Data;
using System;

namespace Daltetia.IO
{
    public interface IDeviceEntitiesSynchronizable
    {
        IEntitySynchroniser CreateSynchroniser(IEnumerable<EntityBase> items, TimeSpan timeout);
    }
}
