/*
 * Keeps a double-valued EntityBase entry in step with an InboundBindingLog and an
 * OutboundBindingLog. The callback installed by the InboundBinding setter writes _value directly,
 * so incoming values never reach Parse. Writes through the internal Value setter notify listeners
 * and then go to Parse, whose callback fills GarsanixScalarValue.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  HtRailVoltageMinus (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class HtRailVoltageMinus: EntityBase
    {
        [NonSerialized()]
        [IgnoreDataMember()]
        private InboundBindingLog _inboundBinding;
        
        [NonSerialized()]
        [IgnoreDataMember()]
        private OutboundBindingLog _outboundBinding;
        
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingLog)value;
                // A null binding passes the cast above and then throws NullReferenceException on
                // this line.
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
            set { _outboundBinding = (OutboundBindingLog)value; }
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
            internal set
            {
                // Doubles compare by value. 0.0 and -0.0 count as equal, so writing -0.0 over 0.0
                // does nothing. NaN never equals itself, so writing NaN over NaN notifies and
                // parses again.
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
