/*
 * Mirrors an integer between EntityBase and a pair of ScalarConvNone bindings, with Value open for
 * writing outside the assembly. Inbound values arrive through the callback set when InboundBinding
 * is assigned and stay on the inbound side. Outbound values enter through Value, are announced to
 * listeners and are then passed to Parse, which can feed a raw value back into
 * GarsanixScalarValue.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  InputHideGain (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class InputHideGain: EntityBase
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
                    // An unchanged device value returns early, leaving GarsanixScalarValue and
                    // listeners untouched.
                    if (_value == convertedValue)
                    {
                        return;
                    }
                    
                    _value = convertedValue;
                    // The raw value is stored before the notice, so a listener for "Value" reads a
                    // matching GarsanixScalarValue.
                    GarsanixScalarValue = garsanixValue;
                    this.NotifyPropertyChanged("Value");
                };
            }
        }
    
        /// <summary>
        /// This property lacks DataMember, so unlike InboundBinding it is not carried by the data
        /// contract. Assigning null disables outbound parsing.
        /// </summary>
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
                // Equal ints end here, so reassigning the current value triggers no notice and no
                // Parse.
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
