/*
 * Holds an integer selection for one object, method and layer address, bound to the device through
 * enum-select bindings. The inbound callback stores a changed selection and its raw scalar, then
 * raises "Value". The public Value setter does the reverse: it stores the number, notifies
 * listeners, and passes the number to the outbound binding's Parse, which may report a raw value
 * back.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  GpioStyle (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    public sealed class GpioStyle : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingEnumSelect _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // Attaching the callback right after the cast means readings flow once the binding
                // is set, including a binding set during deserialization.
                _inboundBinding = (InboundBindingEnumSelect)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    if (_value == convertedValue) return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged("Value");     
                };
            }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingEnumSelect _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingEnumSelect)value; }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private int _value;

        [DataMember]
        public int Value { get { return _value; } set { 
            
            // Equal selections end here, so nothing is sent out.
            if (_value == value) return;
            _value = value;
            // The callback is optional for the binding; if it is never called, GarsanixScalarValue
            // keeps its old value.
            NotifyPropertyChanged("Value"); _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => GarsanixScalarValue = garsanixValue);} }
    }
}
