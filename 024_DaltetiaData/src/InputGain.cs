/*
 * Stores a double for an EntityBase entry, linked to an InboundBindingDecibels for incoming values
 * and an OutboundBindingDecibels for outgoing ones. Incoming values reach _value through the
 * callback set up in the InboundBinding setter, which also copies the raw value and notifies.
 * Outgoing values are written through Value and then passed to Parse.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  InputGain (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class InputGain: EntityBase
    {
        [NonSerialized()]
        [IgnoreDataMember()]
        private InboundBindingDecibels _inboundBinding;
        
        [NonSerialized()]
        [IgnoreDataMember()]
        private OutboundBindingDecibels _outboundBinding;
        
        /// <summary>
        /// Data-contract serialization goes through this property because the field is excluded.
        /// Setting it hooks the callback onto the new binding, and a binding of another type throws
        /// InvalidCastException.
        /// </summary>
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingDecibels)value;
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
            set { _outboundBinding = (OutboundBindingDecibels)value; }
        }
        
        [NonSerialized()]
        [IgnoreDataMember()]
        private double _value;
    
        [DataMember]
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Repeat writes such as -6.0 over -6.0 stop here, so neither listeners nor Parse
                // hear of them.
                if (_value == value)
                {
                    return;
                }
                
                _value = value;
                
                this.NotifyPropertyChanged("Value");
                // Parse runs after listeners are told, and only when an outbound binding is set;
                // its callback stores the raw value in GarsanixScalarValue.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
