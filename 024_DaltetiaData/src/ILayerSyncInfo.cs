/*
 * Lists the members, by object and method number, of one layer on one device channel.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface ILayerSyncInfo
   {
      int ModelNumber { get; }
      int InterfaceNumber { get; }
      int DeviceChannelNo { get; }
      int LayerNumber { get; }
      IEnumerable<ILayerMemberInfo> Members { get; }
   }
}
