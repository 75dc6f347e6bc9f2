/*
 * Supplies input-source choices keyed by model alone, and fall-over choices keyed by both model
 * and interface.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface IDeviceInputChannelEnumsProvider
   {
      IEnumerable<InputSourceChannelItem> FetchInputTypeEnumValues(int modelNumber);
      IEnumerable<FallOverChannelItem> FetchFallOverEnumValues(int modelNumber, int interfaceNo);
   }
}
