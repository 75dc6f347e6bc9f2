/*
 * Declares one call returning a read-only list of entity groups.
 */
using Daltetia.Data;
using System.Collections.Generic;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    interface IFetchChannelInitialValuesProvider
    {
        IReadOnlyList<EntityGroupBase> Fetch();
    }
}
