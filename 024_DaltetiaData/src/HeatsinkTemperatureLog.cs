/*
 * Holds a byte array for one object, method and layer address, linked to the device with binary
 * bindings that do no conversion. The inbound callback stores changed readings and their raw
 * GarsanixBinaryValue. The internal Value setter stores a changed array, raises "Value", and
 * passes it to the outbound Parse. Arrays are compared by contents, not by reference, in both
 * directions.
 */
using System;
using System.Runtime.Serialization;
using System.Linq;
using System.Diagnostics;

namespace Daltetia.Data
{
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  HeatsinkTemperatureLog (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    public sealed class HeatsinkTemperatureLog : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingBinaryConvNone _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // The cast needs InboundBindingBinaryConvNone, and the callback is reattached each
                // time the property is assigned.
                _inboundBinding = (InboundBindingBinaryConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    // A new array with the same bytes, for example {1, 2} replacing another {1,
                    // 2}, is treated as unchanged, and the old array instance is kept.
                    if (_value == convertedValue || _value != null && _value.SequenceEqual(convertedValue)) return;
                    _value = convertedValue;
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged("Value");     
                };
            }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingBinaryConvNone _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingBinaryConvNone)value; }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private byte[] _value;

        [DataMember]
        public byte[] Value { get { return _value; } internal set { 
            
            // The same content comparison applies to writes. A null and a non-null array count
            // as different.
            if (_value == value || _value != null && value != null && _value.SequenceEqual(value)) return;
            _value = value;
            // The stored array is the caller's own instance, so later edits to its bytes are not
            // seen by the comparison above.
            NotifyPropertyChanged("Value"); _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => GarsanixBinaryValue = garsanixValue);} }
    }
}
