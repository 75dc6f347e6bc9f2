/*
 * Forwards the scalar payload untouched as both raw and converted int; with no callback set the
 * message is dropped.
 */
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    public sealed class InboundBindingScalarConvNone : InboundBindingBase, IInboundScalarBinding
    {
        [IgnoreDataMember]
        internal IntValueArrivedDelegate ReceiveConvertedValue { get; set; }

        public void Parse(GarsanixScalarMessageEventArgs eventArgs)
        {
            ReceiveConvertedValue?.Invoke(eventArgs.Payload, eventArgs.Payload);
        }
    }
}
