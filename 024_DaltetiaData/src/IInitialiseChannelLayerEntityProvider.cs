/*
 * Processes a set of entities for one combination of model, interface, channel and layer.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface IInitialiseChannelLayerEntityProvider
   {
      void Parse(int modelNumber, int interfaceNumber, int channelNumber, int layerNumber, IEnumerable<EntityBase> entities);
   }
}
