/*
 * Reads each mapped parameter entity of a layer partition, converts its raw unit value to document
 * scale through the defaults, and packs the pairs into a GroupValues.
 */
using System.Collections.Generic;

using Daltetia.Groups.Core;

namespace Daltetia.Host.Infrastructure.Providers.Groups
{
    internal static class LayerValuesReader
    {
        public static GroupValues Read(LayerGroupPartition partition, OverlayDefaults defaults)
        {
            var response = new List<KeyValuePair<OverlayParam, double>>();
            foreach ((OverlayParam param, var entity) in OverlayParamMap.All(partition))
                response.Add(new KeyValuePair<OverlayParam, double>(param, defaults.ToDocument(param, OverlayParamMap.ReadUnits(entity))));
            return GroupValues.From(response);
        }
    }
}
