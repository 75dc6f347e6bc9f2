/*
 * Returns load impedance enumeration sets for a given device model and interface.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface ILoadImpedanceTypeValuesProvider
   {
      IEnumerable<ILoadImpedanceTypeEnumerations> Fetch(int deviceModelNo, int interfaceNumber);
   }
}
