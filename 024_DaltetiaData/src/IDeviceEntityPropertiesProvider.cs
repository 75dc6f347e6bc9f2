/*
 * Resolves DeviceEntityProperties for a given model number and interface number.
 */
namespace Daltetia.Data
{
   public interface IDeviceEntityPropertiesProvider
   {
      DeviceEntityProperties Fetch(int modelNumber, int interfaceNumber);
   }
}
