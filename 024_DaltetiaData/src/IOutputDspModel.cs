/*
 * Describes one output DSP channel through its Guid, channel number and parent device layout. It
 * also exposes route, Dante route and socket selections, EQ curve parameter groups, entity and
 * limiter values, bridge configuration, crossover filter choices and an untyped device.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface IOutputDspModel
   {
      Guid Id { get; }
      IDeviceModelLayout Parent { get; }
      int ChannelNo { get; }
      RouteSource Route { get; }
      RouteDanteSource DanteRoute { get; }
      RouteSocketSelect RouteSocket { get; }
      IReadOnlyList<EntityGroupBase> EqCurveParameters { get; }
      IReadOnlyList<EntityBase> Values { get; }
      IReadOnlyList<EntityBase> LimiterValues { get;}
      IBridgeConfiguration BridgeConfiguration { get; }
      IReadOnlyList<ISupportedFilter> XOverHighPassFilters { get; }
      IReadOnlyList<ISupportedFilter> XOverLowPassFilters { get; }
      object Device { get; }
   }
}
