/*
 * Passes a binary payload through unchanged: the same array goes to the callback as both raw and
 * converted value, whole, regardless of NumBytes.
 */
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    public sealed class InboundBindingBinaryConvNone : InboundBindingBase, IInboundBlobBinding
    {
        [IgnoreDataMember]
        internal PassthruBinaryValueArrivedDelegate ReceiveConvertedValue { get; set; }

        public void Parse(GarsanixBinaryMessageEventArgs eventArgs)
        {
            ReceiveConvertedValue?.Invoke(eventArgs.Payload, eventArgs.Payload);
        }
    }
}
