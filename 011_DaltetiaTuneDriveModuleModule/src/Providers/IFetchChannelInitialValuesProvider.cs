using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    /// <summary>
    /// Fetches when initially required
    /// </summary>
    internal interface IFetchChannelInitialValuesProvider
    {
        /// <summary>
        /// Returns the entity groups holding a channel's starting values, as a read-only list.
        /// </summary>
        IReadOnlyList<EntityGroupBase> Fetch();
    }
}
