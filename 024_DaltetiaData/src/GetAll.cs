/*
 * Holds an integer for one object, method and layer address and links it to the device with scalar
 * bindings that do no conversion. Incoming readings update the field and GarsanixScalarValue
 * through the inbound callback. Assigning Value from any caller stores the number, raises "Value"
 * and then asks the outbound binding to parse it, and that binding may report a raw value back.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  GetAll (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    public sealed class GetAll : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingScalarConvNone _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // The callback is rebuilt here each time a binding is set, so it always closes
                // over this entity's own field.
                _inboundBinding = (InboundBindingScalarConvNone)value;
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
        private OutboundBindingScalarConvNone _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private int _value;

        [DataMember]
        public int Value { get { return _value; } set { 
            
            if (_value == value) return;
            _value = value;
            // The callback passed to Parse is the only place on the write path that updates
            // GarsanixScalarValue.
            NotifyPropertyChanged("Value"); _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => GarsanixScalarValue = garsanixValue);} }
    }
}
