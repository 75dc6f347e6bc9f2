using System;

namespace Daltetia.Data
{
    /// <summary>
    /// Sends a byte array unchanged.
    /// </summary>
    public sealed class OutboundBindingBinaryConvNone : OutboundBindingBase, IOutboundBlobBinding
    {
        /// <summary>Event that is provoked when the parameter is to be 'submitted' or in other words sent to the controller.</summary>
        /// WARNING! THIS EVENT MUST BE EXPLICITLY IMPLEMENTED BECAUSE OF THE LOCKING/CONCURRENCY THAT IS REQUIRED!
        private event EventHandler<GarsanixBinaryMessageEventArgs> _submitMessage;

        /// <summary>Event that is provoked when the parameter is to be 'submitted' or in other words sent to the controller.</summary>
        /// WARNING! THIS EVENT MUST BE EXPLICITLY IMPLEMENTED BECAUSE OF THE LOCKING/CONCURRENCY THAT IS REQUIRED!
        event EventHandler<GarsanixBinaryMessageEventArgs> IOutboundBlobBinding.SubmitMessage
        {
            // Subscriptions change under PadLock, so concurrent add and remove calls cannot lose a
            // handler.
            add { lock (PadLock) { _submitMessage += value; } }
            remove { lock (PadLock) { _submitMessage -= value; } }
        }

        /// <param name="value">       The value. </param>
        /// <param name="objNo">       The obj no. </param>
        /// <param name="methodNo">    The method no. </param>
        /// <param name="methodDataType">The value type. </param>
        /// <param name="garsanixValue">  The garsanix value. </param>
        public void Parse(byte[] value, uint objNo, uint methodNo, uint methodDataType, ushort layerNo, Action<byte[]> garsanixValue)
        {
            // A null value throws on value.Length. The array is not copied, so later changes to it
            // reach subscribers.
            var eventArgs = new GarsanixBinaryMessageEventArgs
            {
                ObjectNumber = objNo,
                MethodNumber = methodNo,
                TypeId = methodDataType,
                Payload = value,
                LayerNumber = layerNo,
                NumBytes = (short)(value.Length)
            };

            // garsanixValue gets the same array before subscribers are notified.
            garsanixValue(eventArgs.Payload);
            _submitMessage?.Invoke(this, eventArgs);
        }
    }
}
