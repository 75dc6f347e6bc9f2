/*
 * Carries a double value between EntityBase and an InboundBindingLog / OutboundBindingLog pair.
 * Incoming values pass through a callback that skips repeats and sets _value, GarsanixScalarValue
 * and the notice. Outgoing values enter through the public Value setter, which skips repeats,
 * notifies and calls Parse.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  InfoDistance (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class InfoDistance: EntityBase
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
                    if (_value == convertedValue)
                    {
                        return;
                    }
                    
                    // The field is written here rather than through Value, so an incoming reading
                    // is not handed back to OutboundBindingLog.Parse.
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    this.NotifyPropertyChanged("Value");
                };
            }
        }
    
        /// <summary>
        /// This property has no DataMember, so the outbound binding is not part of the data
        /// contract.
        /// </summary>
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
            set
            {
                if (_value == value)
                {
                    return;
                }
                
                _value = value;
                
                this.NotifyPropertyChanged("Value");
                // GarsanixScalarValue changes only if Parse calls the lambda; until then it keeps
                // the raw value from before this assignment.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
