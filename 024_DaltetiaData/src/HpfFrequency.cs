/*
 * Holds a frequency as a double for one object, method and layer address, with kHz bindings in
 * both directions. Readings come in through the inbound callback and update the field, the raw
 * scalar and listeners. Writes through the public Value setter notify listeners first and then
 * call the outbound Parse, which may hand back a raw value to store.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  HpfFrequency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    public sealed class HpfFrequency : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingkHz _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // Other binding types fail this cast; the callback is bound to this entity's
                // field.
                _inboundBinding = (InboundBindingkHz)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    if (_value == convertedValue) return;
                    // Readings set the field directly and skip the setter, so they are not sent
                    // back out through Parse.
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged("Value");     
                };
            }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingkHz _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingkHz)value; }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private double _value;

        [DataMember]
        public double Value { get { return _value; } set { 
            
            // Exact double comparison: repeating the stored value does nothing, while NaN always
            // passes and is sent again.
            if (_value == value) return;
            _value = value;
            NotifyPropertyChanged("Value"); _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => GarsanixScalarValue = garsanixValue);} }
    }
}
