/*
 * Bundles a description with read-only lists of layer members and periodic assignments, each
 * identified by object and method numbers.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface IDeviceLayerSyncInfo
   {
      string Description { get; }
      IReadOnlyList<ILayerMemberInfo> LayerMembers { get; }
      IReadOnlyList<IPeriodicAssignment> Periodics { get; }
   }
}
