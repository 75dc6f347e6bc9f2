/*
 * Holds an integer setting that can be written from outside the assembly, since its Value setter
 * is public. Inbound device values come through the callback hooked in the InboundBinding setter
 * and update _value and GarsanixScalarValue without calling Parse. Values set on Value are
 * announced first and then given to the outbound binding's Parse, together with the entity's
 * object, method, data type and layer numbers.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  IdenticalObjectAssignToAll (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class IdenticalObjectAssignToAll: EntityBase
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
                // Each assignment installs a new callback on the incoming binding. A binding of
                // another InboundBindingBase type fails the cast with InvalidCastException.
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
                // Writing 4 when 4 is held returns here with no notice and no Parse, so repeated
                // assignments don't reach the outbound binding.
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
