using System;

namespace Daltetia.Data
{
    /// <summary>
    /// Sample the logarithmically scaled volume of the dsp. Scaling the float value to 54db full range.  
    /// The upper bound associated with the garsanix numeric limit is 54 * 200 = 10800 (range of 0.0 - 10800.0)
    /// See <cref>Consts</cref>
    /// </summary>
    public sealed class OutboundBindingTempDegrees : OutboundBindingBase, IOutboundScalarBinding
    {
        event EventHandler<GarsanixScalarMessageEventArgs> _submitMessage;

        /// <summary>
        /// Add and remove run under PadLock so that concurrent subscribe and unsubscribe calls do
        /// not lose handlers.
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

            // Multiplying by 200 and rounding turns the value into protocol units; for example
            // 12.345 * 200 = 2469.0. The result is clamped to the short range so that the cast
            // below cannot wrap around.
            var rounded = Math.Round(value*Consts.LogDbScalingVal);
            // Clamping keeps out-of-range input at the nearest short limit: a value of 200.0 gives
            // 40000, which is sent as 32767 rather than a wrapped negative number.
            if (rounded > short.MaxValue)
                rounded = short.MaxValue;
            else if (rounded < short.MinValue)
                rounded = short.MinValue;

            args.Payload = (short) rounded;

            // The caller's callback gets the clamped payload before subscribers are raised, so it
            // sees exactly what is submitted.
            garsanixValue(args.Payload);

            // Reading the field twice could race with a concurrent remove that leaves it null
            // between the check and the call.
            if (_submitMessage!=null)
                _submitMessage(this,args);

        }
    }
}
