/*
 * Combines the supported filter lists of every device in the resources' master list into three
 * collections: input high-pass, crossover high-pass and crossover low-pass. Fetch loads the first
 * device's filters, then unions in each further device's filters. The comparator treats two
 * filters as equal when device value, group and name all match. Each collection therefore holds
 * every distinct filter that any device supports.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;


namespace Daltetia.Data.Providers
{
    [Export(typeof(IFetchAllDeviceFiltersProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class FetchAllDeviceFiltersProvider : IFetchAllDeviceFiltersProvider
    {
        private readonly ExportFactory<FetchDeviceFiltersProvider> _filtersProviderFactory;
        private readonly ResourcesProvider _resources;
        internal sealed class Result : IFetchAllDeviceFiltersProviderResult
        {
            public IEnumerable<ISupportedFilter> CommonInputHighPassFilters { get; internal set; }
            public IEnumerable<ISupportedFilter> CommonXOverHighPassFilters { get; internal set; }
            public IEnumerable<ISupportedFilter> CommonXOverLowPassFilters { get; internal set; }
        }

        [ImportingConstructor]
        public FetchAllDeviceFiltersProvider(ResourcesProvider resources,
            ExportFactory<FetchDeviceFiltersProvider> filtersProviderFactory)
        {
            _resources = resources;
            _filtersProviderFactory = filtersProviderFactory;
        }

        public IFetchAllDeviceFiltersProviderResult Fetch()
        {

            // An empty master list makes First throw.
            var firstDevice = _resources.DeviceMasterList.First();
            using (var filtersProvider = _filtersProviderFactory.CreateExport())
            {

                var firstDeviceFilters = filtersProvider.Value.Fetch(firstDevice.ModelNumber, firstDevice.InterfaceNumber);
                // Each filter passes through AsReadonly before it can enter a result collection.
                IEnumerable<ISupportedFilter> commonInputHighPassFilters = firstDeviceFilters.InputHighPass.Select(i => i.AsReadonly());
                IEnumerable<ISupportedFilter> commonXOverHighPassFilters = firstDeviceFilters.XOverHighPass.Select(i => i.AsReadonly());
                IEnumerable<ISupportedFilter> commonXOverLowPassFilters = firstDeviceFilters.XOverLowPass.Select(i => i.AsReadonly());

                var comparator = new DeviceSupportedFiltersComparator();
                foreach (var item in _resources.DeviceMasterList.Skip(1))
                {
                    //Gets Device Supported Filters
                    var filters = filtersProvider.Value.Fetch(item.ModelNumber, item.InterfaceNumber);
                    // Union is deferred, so the chains are evaluated each time a result collection
                    // is enumerated. The first occurrence of each filter is kept, in device order.
                    commonXOverHighPassFilters = commonXOverHighPassFilters.Union(filters.XOverHighPass.Select(i => i.AsReadonly()), comparator);
                    commonXOverLowPassFilters = commonXOverLowPassFilters.Union(filters.XOverLowPass.Select(i => i.AsReadonly()), comparator);
                    commonInputHighPassFilters = commonInputHighPassFilters.Union(filters.InputHighPass.Select(i => i.AsReadonly()), comparator);
                }

                return new Result { CommonInputHighPassFilters = commonInputHighPassFilters, CommonXOverHighPassFilters = commonXOverHighPassFilters, CommonXOverLowPassFilters = commonXOverLowPassFilters };
            }
        }
        internal sealed class DeviceSupportedFiltersComparator : IEqualityComparer<ISupportedFilter>
        {
            public bool Equals(ISupportedFilter x, ISupportedFilter y)
            {
                // Two filters are equal only when all three fields match.
                return x.DeviceValue == y.DeviceValue && x.Group == y.Group && x.Name == y.Name;
            }

            public int GetHashCode(ISupportedFilter obj)
            {
                // Combines the hashes of the same three fields that Equals compares, so equal
                // filters always hash alike, as Union requires.
                return obj.Name.GetHashCode() ^ obj.Group.GetHashCode() ^ obj.DeviceValue.GetHashCode();
            }
        }
    }
}
