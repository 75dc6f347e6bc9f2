/*
 * Creates a nearest-value finder from a lookup policy and a read-only quantised item sequence.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface IFindNearestQuantisedDoubleValueProviderFactory
   {
      IFindNearestQuantisedDoubleValueProvider  Create(FindNearestQuantisedValuePolicy policy,  IReadOnlyList<IQuantisedItem> quantisedSequence);
   }
}
