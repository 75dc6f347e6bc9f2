/*
 * Identifies an input channel by Guid, logical name, channel numbers and an untyped device.
 */
using System;

namespace Daltetia.Data
{
   public interface IInputChannel
   {
     string LogicalName { get; }
      Guid Id { get; }
      int ChannelNo { get; }
      int DeviceChannelNo { get; }
      object Device { get; }
   }
}
