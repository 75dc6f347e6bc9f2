/*
 * Answers whether logging is supported for a given device model layout.
 */
namespace Daltetia.Data
{
   public interface IDeviceLogsQueryProvider
   {
      bool SupportsLog(IDeviceModelLayout layout);
   }
}
