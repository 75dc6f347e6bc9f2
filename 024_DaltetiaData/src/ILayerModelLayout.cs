/*
 * Describes one layer, keyed by model, interface, channel and layer number. It holds entity lists
 * and EQ curve parameter groups, with non-EQ-curve entities also listed separately.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface ILayerModelLayout
   {
       int ModelNumber { get; }
       int InterfaceNumber { get; }
       int ChannelNumber { get; }
       int LayerNumber { get; }
       IReadOnlyList<EntityBase> AllEntities { get; }
       IReadOnlyList<EntityBase> NonEqCurveEntities { get; }
       IReadOnlyList<EntityGroupBase> EqCurveParameters { get; }
   }
}
