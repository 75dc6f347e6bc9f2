/*
 * Looks up per-channel Dante output source enumerations for a given device model and interface.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface IDanteDeviceValuesProvider
   {
      IEnumerable<IDanteOutputSourceChannelEnumerations> FetchOutputChanSourceEnums(int deviceModelNo, int interfaceNumber);
   }
}
