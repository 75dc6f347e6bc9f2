/*
 * Tracks an integer reading under the ObjectNumber, MethodNumber and LayerNumber inherited from
 * EntityBase. An InboundBindingScalarConvNone delivers a raw value with its converted int through
 * the callback attached in the InboundBinding setter. An OutboundBindingScalarConvNone receives
 * writes made through Value and reports a raw value back. The two paths share _value and
 * GarsanixScalarValue.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  HtUnderVoltageCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class HtUnderVoltageCounter: EntityBase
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
                    // An unchanged reading returns early, so GarsanixScalarValue and listeners are
                    // untouched.
                    if (_value == convertedValue)
                    {
                        return;
                    }
                    
                    // Because _value starts at 0, a first inbound reading of 0 is dropped by the
                    // check above and does not set GarsanixScalarValue. A reading of 7 stores 7,
                    // records its raw value and notifies.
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
            internal set
            {
                if (_value == value)
                {
                    return;
                }
                
                // The field is set before Parse is called, so a listener or Parse callback reading
                // Value already sees the new number.
                _value = value;
                
                this.NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
