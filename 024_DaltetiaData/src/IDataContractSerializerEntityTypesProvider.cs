/*
 * Supplies a sequence of System.Type objects through its single Create method.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface IDataContractSerializerEntityTypesProvider
   {
      IEnumerable<System.Type> Create();
   }
}
