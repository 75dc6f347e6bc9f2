/*
 * Holds an integer selection for one object, method and layer address through enum-select
 * bindings. The inbound callback takes a raw scalar and a converted selection, stores a changed
 * selection together with its raw form, and raises "Value". The public Value setter stores the
 * selection, notifies listeners and then passes it to the outbound Parse with the address and
 * MethodDataType; Parse may return a raw value through its callback.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  HpfShape (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    public sealed class HpfShape : EntityBase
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
                // The binding must be InboundBindingEnumSelect. Any other binding type fails the
                // cast before the callback is attached.
                _inboundBinding = (InboundBindingEnumSelect)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    // An unchanged selection leaves GarsanixScalarValue as it was and raises no
                    // notice.
                    if (_value == convertedValue) return;
                    // The field is set directly, so a selection read from the device is not sent
                    // back through Parse.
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
            
            if (_value == value) return;
            _value = value;
            // GarsanixScalarValue is set here only if Parse invokes the callback.
            NotifyPropertyChanged("Value"); _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => GarsanixScalarValue = garsanixValue);} }
    }
}
