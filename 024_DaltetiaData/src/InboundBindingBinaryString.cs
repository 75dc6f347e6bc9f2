/*
 * Decodes the first NumBytes bytes of a binary payload as ASCII and passes the raw array plus that
 * string on.
 */
using System.Runtime.Serialization;
using System.Text;

namespace Daltetia.Data
{
    public sealed class InboundBindingBinaryString : InboundBindingBase, IInboundBlobBinding
    {
        [IgnoreDataMember]
        internal StringValueArrivedDelegate ReceiveConvertedValue { get; set; }

        public void Parse(GarsanixBinaryMessageEventArgs eventArgs)
        {
            // Bytes above 127 decode as '?'.
            ReceiveConvertedValue?.Invoke(eventArgs.Payload, Encoding.ASCII.GetString(eventArgs.Payload, 0, eventArgs.NumBytes));
        }
    }
}
