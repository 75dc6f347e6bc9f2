/*
 * Hands a scalar payload to the callback unchanged, as both the raw value and the converted int,
 * when a callback is set.
 */
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    public sealed class InboundBindingEnumSelect : InboundBindingBase, IInboundScalarBinding
    {
        [IgnoreDataMember]
        internal IntValueArrivedDelegate ReceiveConvertedValue { get; set; }

        public void Parse(GarsanixScalarMessageEventArgs eventArgs)
        {
            ReceiveConvertedValue?.Invoke(eventArgs.Payload, eventArgs.Payload);
        }
    }
}
