/*
 * Builds device model layouts from model number, interface number and a Dante-card flag. It also
 * exposes entity value limits and interface metadata, either for one model and interface pair or
 * for all of them.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface IDeviceModelFactory
   {
      IDeviceModelLayout Create(int modelNumber, int interfaceNumber, bool danteCardInstalled);
      IEnumerable<EntityLegalRange> FetchEntityValueLimits(int modelNumber, int interfaceNumber);
      IEnumerable<IInterfaceInfo> FetchAllInterfaceInfo();
      IInterfaceInfo FetchInterfaceInfo(int modelNumber, int interfaceNumber);
   }
}
