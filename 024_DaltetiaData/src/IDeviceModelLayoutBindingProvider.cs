/*
 * Attaches an untyped device object to a given device model layout.
 */
namespace Daltetia.Data
{
   public interface IDeviceModelLayoutBindingProvider
   {
      void BindDevice(object device, IDeviceModelLayout model);
   }
}
