using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.Cataloguing.Providers
{
    /// <summary>
    /// Chooses the input type a saved route input pair select is restored with.
    /// </summary>
    internal interface IRouteInputTypeSelectRemapper
    {
        /// <summary>
        /// Returns the value to write for the pair select, given all the saved entities of the device.
        /// </summary>
        int Remap(RouteInputTypeSelect sourcePairSelect, IReadOnlyCollection<EntityBase> sourceEntities);
    }
}
