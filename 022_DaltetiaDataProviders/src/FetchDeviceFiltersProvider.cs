/*
 * Loads one device's supported filters from a compressed embedded resource whose name is built
 * from the model and interface numbers.
 */
using System.ComponentModel.Composition;

namespace Daltetia.Data.Providers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class FetchDeviceFiltersProvider
    {
        public DeviceSupportedFilters Fetch(int modelNumber, int interfaceNumber)
        {
            // Example: model 10 and interface 2 read
            // "Daltetia.Data.Providers.Resources.device.filters.10.2.gz".
            var path = string.Format("Daltetia.Data.Providers.Resources.device.filters.{0}.{1}.gz", modelNumber,
                interfaceNumber);
            return FetchCompressedResource.Fetch<DeviceSupportedFilters>(path);
        }
    }
}
