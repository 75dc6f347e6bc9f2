/*
 * Wraps an outgoing byte array in a binary message event carrying its object, method, layer and
 * type numbers, and sets NumBytes from the array length. It first passes the payload to the
 * caller's callback, then raises the explicitly implemented submit event. Subscribers are added
 * and removed under PadLock from the base class.
 */
using System;


namespace Daltetia.Data
{
    /// <summary>
    /// Converts a byte[] to a blob value
    /// </summary>
    public sealed class OutboundBindingGarsanixToSerialData: OutboundBindingBase, IOutboundBlobBinding 
    {
        event EventHandler<GarsanixBinaryMessageEventArgs> _submitMessage;

        event EventHandler<GarsanixBinaryMessageEventArgs> IOutboundBlobBinding.SubmitMessage
        {
            add
            {
                lock (PadLock)
                    _submitMessage += value;
            }
            remove
            {
                lock (PadLock)
                    _submitMessage -= value;
            }
        }

        /// <summary>
        /// The value must be non-null because its Length is read, and garsanixValue must be
        /// non-null because it is invoked directly.
        /// </summary>
        public void Parse(byte[] value, uint objNo, uint methodNo, uint methodDataType, ushort layerNo, Action<byte[]> garsanixValue)
        {
            var e = new GarsanixBinaryMessageEventArgs
            {
                ObjectNumber = objNo,
                MethodNumber = methodNo,
                TypeId = methodDataType,
                Payload = value,
                LayerNumber = layerNo,
                NumBytes = (short) value.Length
            };

             // Runs before subscribers are notified, so an exception from this callback means the
             // submit event is never raised.
             garsanixValue(e.Payload);

            // Raised outside the lock; the null-conditional call skips raising when nobody has
            // subscribed.
            _submitMessage?.Invoke(this,e);
        
        }
    }
}
