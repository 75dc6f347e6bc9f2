using System;

namespace Daltetia.Data
{
    /// <summary>
    /// Sample the logarithmically scaled volume of the dsp. Scaling the float value to 54db full range.  
    /// The upper bound associated with the garsanix numeric limit is 54 * 200 = 10800 (range of 0.0 - 10800.0)
    /// See <cref>Consts</cref>
    /// </summary>
    public sealed class OutboundBindingVolts : OutboundBindingBase, IOutboundScalarBinding
    {
        event EventHandler<GarsanixScalarMessageEventArgs> _submitMessage;

        /// <summary>
        /// Explicit interface event: handlers are only reachable through IOutboundScalarBinding,
        /// and changes to the list are serialized on PadLock.
        /// </summary>
        event EventHandler<GarsanixScalarMessageEventArgs> IOutboundScalarBinding.SubmitMessage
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
        /// Making use of the ValueUpdated event on the DspEntity for populating the Plugin's Consumer.
        /// </summary>
        /// <param name="value">
        /// Analog type value
        /// </param>
        /// <param name = "objNo">
        /// DSP object number
        /// </param>
        /// <param name = "methodNo">
        /// DSP Method (action) number
        /// </param>
        /// <param name = "methodDataType">
        /// Data-type as defined in the DSPChip DLL
        /// </param>
        /// <param name="layerNo">Layer number</param>
        /// <param name="garsanixValue">Garsanix adjusted value</param>
        public void Parse(double value, uint objNo, uint methodNo, uint methodDataType, ushort layerNo,
            Action<short> garsanixValue)
        {
            var args = new GarsanixScalarMessageEventArgs
            {
                ObjectNumber = objNo,
                MethodNumber = methodNo,
                TypeId = methodDataType,
                LayerNumber = layerNo
            };

            // Same scaling as the other log binding: value * 200, rounded, then clamped. For
            // example, -3.2 becomes -640.
            var rounded = Math.Round(value * Consts.LogDbScalingVal);
            if (rounded > short.MaxValue)
                rounded = short.MaxValue;
            else if (rounded < short.MinValue)
                rounded = short.MinValue;

            // The cast is safe only because of the clamp above. Removing the clamp would let large
            // values wrap around.
            args.Payload = (short) rounded;

            garsanixValue(args.Payload);

            // The null-conditional invoke reads the delegate once, so it cannot fail if the last
            // handler is removed concurrently.
            _submitMessage?.Invoke(this,args);

        }


    }
}
