/*
 * Creates a synchroniser for a set of entities, bounded by the given timeout.
 */
using System;
using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.IO
{
    public interface IDeviceEntitiesSynchronizable
    {
        IEntitySynchroniser CreateSynchroniser(
            IEnumerable<EntityBase> items,
            TimeSpan timeout);
    }
}
