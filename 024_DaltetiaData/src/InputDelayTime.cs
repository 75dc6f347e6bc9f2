/*
 * Keeps a double setting in step with an InboundBindingLog and an OutboundBindingLog. The callback
 * installed by the InboundBinding setter is the inbound route and touches only _value,
 * GarsanixScalarValue and the notice. The public Value setter is the outbound route and ends in
 * Parse, whose callback records the raw value.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  InputDelayTime (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class InputDelayTime: EntityBase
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
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    // NaN never equals NaN, so a repeated NaN reading is not filtered here and
                    // notifies each time. 0.0 and -0.0 compare equal, so the second of the two is
                    // dropped.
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
            // The setter is public, so any caller can push a new value out through Parse. Setting
            // the same number twice sends it once.
            set
            {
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
