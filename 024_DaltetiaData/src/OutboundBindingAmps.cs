using System;

namespace Daltetia.Data
{
    /// <summary>
    /// Encodes amps as value·200 in a short, the inverse of the inbound payload/200.
    /// </summary>
    public sealed class OutboundBindingAmps : OutboundBindingBase, IOutboundScalarBinding
    {
        /// <summary>Event that is provoked when the parameter is to be 'submitted' or in other words sent to the controller.</summary>
        /// WARNING! THIS EVENT MUST BE EXPLICITLY IMPLEMENTED BECAUSE OF THE LOCKING/CONCURRENCY THAT IS REQUIRED!
        private event EventHandler<GarsanixScalarMessageEventArgs> _submitMessage;

        /// <summary>Event that is provoked when the parameter is to be 'submitted' or in other words sent to the controller.</summary>
        /// WARNING! THIS EVENT MUST BE EXPLICITLY IMPLEMENTED BECAUSE OF THE LOCKING/CONCURRENCY THAT IS REQUIRED!
        event EventHandler<GarsanixScalarMessageEventArgs> IOutboundScalarBinding.SubmitMessage
        {
            // Subscriptions change under PadLock, so concurrent add and remove calls cannot lose a
            // handler.
            add { lock (PadLock) { _submitMessage += value; } }
            remove { lock (PadLock) { _submitMessage -= value; } }
        }

        /// <param name="value">       The value. </param>
        /// <param name="objNo">       The object no. </param>
        /// <param name="methodNo">    The method no. </param>
        /// <param name="methodDataType">The value type. </param>
        /// <param name="garsanixValue">  The garsanix value. </param>
        public void Parse(double value, uint objNo, uint methodNo, uint methodDataType, ushort layerNo, Action<short> garsanixValue)
        {
            var eventArgs = new GarsanixScalarMessageEventArgs
            {
                ObjectNumber = objNo,
                MethodNumber = methodNo,
                TypeId = methodDataType,
                LayerNumber = layerNo
            };

            // For example, 1.5 A gives 300. Math.Round rounds halves to even, so 0.0025 gives 0.
            var interim = Math.Round(value * Consts.LogDbScalingVal);
            // Clamping keeps the short cast from wrapping. Anything above 163.835 A is sent as
            // 32767.
            if (interim > short.MaxValue)
            {
                interim = short.MaxValue;
            }
            else if (interim < short.MinValue)
            {
                interim = short.MinValue;
            }

            eventArgs.Payload = (short)interim;
            // garsanixValue runs before subscribers are notified, and it must not be null.
            garsanixValue(eventArgs.Payload);
            _submitMessage?.Invoke(this, eventArgs);
        }
    }
}
