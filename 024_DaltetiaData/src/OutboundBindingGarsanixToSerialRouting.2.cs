/*
 * Builds a binary message event from an outgoing byte array and its object, method, layer and type
 * numbers, with NumBytes set to the array length cast to short. The caller's callback gets the
 * payload first, and then the submit event fires. Subscriptions are changed only under the base
 * class's PadLock.
 */
using System;

namespace Daltetia.Data
{
    /// <summary>
    /// Converts a byte[] to a blob value
    /// </summary>
    public sealed class OutboundBindingGarsanixToSerialRouting: OutboundBindingBase, IOutboundBlobBinding 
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
        /// Both value and garsanixValue must be non-null: Length is read from the array, and the
        /// callback is invoked without a check.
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

             // Runs before the event is raised, so a throw here stops the message from reaching
             // subscribers.
             garsanixValue(e.Payload);

            // Raised without holding PadLock, and raising is skipped when there are no
            // subscribers.
            _submitMessage?.Invoke(this,e);
        
        }
    }
}
