/*
 * Chooses the input-type value for a RouteInputTypeSelect from the other entities in its source
 * set. Remap bounds the select's range on its layer with the next select's object number. If any
 * RouteSelect inside that range has a value of 3 or more, it returns DanteInputTypeValue;
 * otherwise the select keeps its own value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Cataloguing;
using Daltetia.Data;

namespace Daltetia.Cataloguing.Providers
{
    [Export(typeof(IRouteInputTypeSelectRemapper))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class RouteInputTypeSelectRemapper : IRouteInputTypeSelectRemapper
    {
        private const int DanteInputTypeValue = 1;

        public int Remap(RouteInputTypeSelect sourcePairSelect, IReadOnlyCollection<EntityBase> sourceEntities)
        {
            if (sourcePairSelect == null) throw new ArgumentNullException(nameof(sourcePairSelect));
            // With no entities to inspect, nothing can override the select, so its own value
            // stands.
            if (sourceEntities == null) return sourcePairSelect.Value;

            // Example: a select at object 10, with others at 14 and 20 on the same layer, gives
            // 14, so RouteSelects 10 to 13 are checked. With no later select, the range runs up to
            // uint.MaxValue.
            uint nextPairObjectNumber = sourceEntities
                .OfType<RouteInputTypeSelect>()
                .Where(p => p.LayerNumber == sourcePairSelect.LayerNumber && p.ObjectNumber > sourcePairSelect.ObjectNumber)
                .Select(p => p.ObjectNumber)
                .DefaultIfEmpty(uint.MaxValue)
                .Min();

            bool containsOutputSources = sourceEntities
                .OfType<RouteSelect>()
                .Where(r => r.LayerNumber == sourcePairSelect.LayerNumber &&
                            r.ObjectNumber >= sourcePairSelect.ObjectNumber &&
                            r.ObjectNumber < nextPairObjectNumber)
                .Any(r => r.Value >= 3);

            return containsOutputSources ? DanteInputTypeValue : sourcePairSelect.Value;
        }
    }
}
