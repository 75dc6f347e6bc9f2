/*
 * Passes an inbound binary message's payload to the receiver delegate, with the same array given
 * as both arguments. The call does nothing when no receiver is set, and it throws if the event
 * args are null.
 */
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// Converts a byte[] to a blob value
    /// </summary>
    public sealed class InboundBindingGarsanixToSerialData: InboundBindingBase, IInboundBlobBinding 
    {
        [IgnoreDataMember]
        internal PassthruBinaryValueArrivedDelegate ReceiveConvertedValue { get; set; }

        public void Parse(GarsanixBinaryMessageEventArgs eventArgs) 
        {
            ReceiveConvertedValue?.Invoke(eventArgs.Payload, eventArgs.Payload);
        }
    }
}
