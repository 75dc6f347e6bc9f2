/*
 * Returns default value sets, either generic or chosen by model, interface and Dante-card
 * presence.
 */
namespace Daltetia.Data
{
   public interface IDefaultDeviceValuesProvider
   {
      IDefaultDeviceValues FetchDefault();
      IDefaultDeviceValues Fetch(int modelNumber, int interfaceNumber,bool danteCardInstalled);
   }
}
