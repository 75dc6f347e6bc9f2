/*
 * Reports whether a device layout holds at least one SupplyCurrentLog, SupplyLog or TemperatureLog
 * entity. Any one of them is enough, and the checks stop at the first kind found.
 */
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Data.Providers
{
  [Export(typeof(IDeviceLogsQueryProvider))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal sealed class DeviceLogsQueryProvider :
    IDeviceLogsQueryProvider
  {
    public bool
      SupportsLog(IDeviceModelLayout layout)
    {
      return layout.AllEntities.OfType<SupplyCurrentLog>().Any() ||
             layout.AllEntities.OfType<SupplyLog>().Any() ||
             layout.AllEntities.OfType<TemperatureLog>().Any();
    }
  }
}
