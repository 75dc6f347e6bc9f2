/*
 * Hands the payload of an inbound binary message to the internal receiver delegate, which is
 * excluded from serialization and gets the same array twice. Without a receiver, nothing happens.
 */
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// Converts a byte[] to a blob value
    /// </summary>
    public sealed class InboundBindingGarsanixToSerialRouting: InboundBindingBase, IInboundBlobBinding 
    {
        [IgnoreDataMember]
        internal PassthruBinaryValueArrivedDelegate ReceiveConvertedValue { get; set; }

        public void Parse(GarsanixBinaryMessageEventArgs eventArgs) 
        {
            ReceiveConvertedValue?.Invoke(eventArgs.Payload, eventArgs.Payload);
        }
    }
}
