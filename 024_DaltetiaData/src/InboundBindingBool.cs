/*
 * Reports a scalar payload as a bool: any positive payload is true, while zero or a negative one
 * such as -5 is false.
 */
using System.Runtime.Serialization;

namespace Daltetia.Data
{
   public sealed class InboundBindingBool : InboundBindingBase, IInboundScalarBinding
   {
      [IgnoreDataMember]
      internal BoolValueArrivedDelegate ReceiveConvertedValue { get; set; }

      public void Parse(GarsanixScalarMessageEventArgs eventArgs)
      {
         ReceiveConvertedValue?.Invoke(eventArgs.Payload, eventArgs.Payload > 0);
      }
   }
}
