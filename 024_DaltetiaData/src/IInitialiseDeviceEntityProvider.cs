/*
 * Processes a set of entities for one model and interface combination.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface IInitialiseDeviceEntityProvider
   {
      void Parse(int modelNumber, int interfaceNumber, IEnumerable<EntityBase> entities);
   }
}
