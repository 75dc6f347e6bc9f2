/*
 * Mirrors a bool between EntityBase and a pair of Bool bindings. The inbound route is the callback
 * that the InboundBinding setter installs: it drops repeats and sets _value, GarsanixScalarValue
 * and the notice, without reaching Parse. The outbound route is the public Value setter: it drops
 * repeats, notifies, then calls Parse.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  InputPolarity (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class InputPolarity: EntityBase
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
                // A binding of any other type throws InvalidCastException here. Null gets through
                // the cast but fails when the callback is assigned.
                _inboundBinding = (InboundBindingBool)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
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
                if (_value == value)
                {
                    return;
                }
                
                _value = value;
                
                this.NotifyPropertyChanged("Value");
                // GarsanixScalarValue is set only if Parse invokes the lambda, and that can only
                // happen after listeners were told of the change.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
