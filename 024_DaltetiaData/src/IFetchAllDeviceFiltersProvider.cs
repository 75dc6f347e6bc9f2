/*
 * Fetch returns a single result object that exposes three filter sequences: input high-pass,
 * crossover high-pass and crossover low-pass. Each sequence holds ISupportedFilter entries.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface IFetchAllDeviceFiltersProvider
   {
      IFetchAllDeviceFiltersProviderResult Fetch();
   }

   public interface IFetchAllDeviceFiltersProviderResult
   {
      IEnumerable<ISupportedFilter> CommonInputHighPassFilters { get; }
      IEnumerable<ISupportedFilter> CommonXOverHighPassFilters { get; }
      IEnumerable<ISupportedFilter> CommonXOverLowPassFilters { get; }   
   }
}
