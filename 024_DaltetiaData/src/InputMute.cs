/*
 * Keeps a true/false setting of an EntityBase entry in step with an InboundBindingBool and an
 * OutboundBindingBool. Received values come through the callback attached in the InboundBinding
 * setter and set _value and GarsanixScalarValue without calling Parse. Assignments to Value notify
 * listeners and then call Parse, which can write a raw value back.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  InputMute (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class InputMute: EntityBase
    {
        [NonSerialized()]
        [IgnoreDataMember()]
        private InboundBindingBool _inboundBinding;
        
        [NonSerialized()]
        [IgnoreDataMember()]
        private OutboundBindingBool _outboundBinding;
        
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingBool)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    // Only a true/false flip passes; a repeated state neither notifies nor touches
                    // GarsanixScalarValue.
                    if (_value == convertedValue)
                    {
                        return;
                    }
                    
                    // Starting from the default false, a received true sets the field, records its
                    // raw value and notifies. A following true is dropped by the check above.
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    this.NotifyPropertyChanged("Value");
                };
            }
        }
    
        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingBool)value; }
        }
        
        [NonSerialized()]
        [IgnoreDataMember()]
        private bool _value;
    
        [DataMember]
        public bool Value
        {
            get
            {
                return _value;
            }
            set
            {
                // With only two states, every assignment that gets past this check is a flip, and
                // each flip is announced and then parsed.
                if (_value == value)
                {
                    return;
                }
                
                _value = value;
                
                this.NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
