using System;
using System.Text;

namespace Daltetia.Data
{
    /// <summary>
    /// Sends a string as ASCII bytes.
    /// </summary>
    public sealed class OutboundBindingBinaryString : OutboundBindingBase, IOutboundBlobBinding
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
        public void Parse(string value, uint objNo, uint methodNo, uint methodDataType, ushort layerNo, Action<byte[]> garsanixValue)
        {
            // A null string becomes empty, so a zero-length payload is sent instead of throwing.
            if (string.IsNullOrEmpty(value)) value = string.Empty;

            // ReSharper disable once UseObjectOrCollectionInitializer
            var eventArgs = new GarsanixBinaryMessageEventArgs
            {
                ObjectNumber = objNo,
                MethodNumber = methodNo,
                TypeId = methodDataType,
                LayerNumber = layerNo,
                Payload = Encoding.ASCII.GetBytes(value)
            };

            // NumBytes is set after the encoding because it depends on the encoded array length.
            // Characters outside ASCII become '?'.
            eventArgs.NumBytes = (short)eventArgs.Payload.Length;

            // garsanixValue sees the bytes before subscribers are notified.
            garsanixValue(eventArgs.Payload);
            _submitMessage?.Invoke(this, eventArgs);
        }
    }
}
