/*
 * Keeps an integer setting with a public Value and ScalarConvNone bindings on both sides. The
 * InboundBinding setter hooks a callback through which received values update _value and
 * GarsanixScalarValue and raise a "Value" notice, without going through Parse. Assignments to
 * Value raise the same notice and are then handed to the outbound binding.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  InputHideDelay (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class InputHideDelay: EntityBase
    {
        [NonSerialized()]
        [IgnoreDataMember()]
        private InboundBindingScalarConvNone _inboundBinding;
        
        [NonSerialized()]
        [IgnoreDataMember()]
        private OutboundBindingScalarConvNone _outboundBinding;
        
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    // An incoming 3 while 3 is held returns here, leaving GarsanixScalarValue as
                    // it was even when the raw value passed in is different.
                    if (_value == convertedValue)
                    {
                        return;
                    }
                    
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    this.NotifyPropertyChanged("Value");
                };
            }
        }
    
        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
        }
        
        [NonSerialized()]
        [IgnoreDataMember()]
        private int _value;
    
        [DataMember]
        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value == value)
                {
                    return;
                }
                
                _value = value;
                
                this.NotifyPropertyChanged("Value");
                // Parse gets the value along with the entity's ObjectNumber, MethodNumber,
                // MethodDataType and LayerNumber. Its lambda is the only place where this route
                // sets GarsanixScalarValue.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
