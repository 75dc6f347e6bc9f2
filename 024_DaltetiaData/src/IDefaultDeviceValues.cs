/*
 * Queries default values by generic type, returning all of them, the first, or one matched by
 * method and object number.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface IDefaultDeviceValues
   {
      IEnumerable<T> GetGarsanixTypeCollection<T>();
      T GetFirst<T>();
      T GetSpecific<T>(uint methodNumber, uint objectNumber) where T : EntityBase;
   }
}
