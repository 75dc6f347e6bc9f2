/*
 * Stores a double value for an EntityBase entry, bound in with an InboundBindingPercent and out
 * with an OutboundBindingPercent. The InboundBinding setter hooks a callback that updates _value
 * and GarsanixScalarValue directly, bypassing the Value setter and so never calling Parse. The
 * public Value setter raises the change notice and then hands the number to Parse.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  InfoComponentNumber (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class InfoComponentNumber: EntityBase
    {
        [NonSerialized()]
        [IgnoreDataMember()]
        private InboundBindingPercent _inboundBinding;
        
        [NonSerialized()]
        [IgnoreDataMember()]
        private OutboundBindingPercent _outboundBinding;
        
        /// <summary>
        /// The binding is serialized through this property because the field carries
        /// IgnoreDataMember. An argument of another binding type throws InvalidCastException at the
        /// cast.
        /// </summary>
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingPercent)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    if (_value == convertedValue)
                    {
                        return;
                    }
                    
                    _value = convertedValue;
                    // The raw value is stored before the notice, so listeners see Value and
                    // GarsanixScalarValue already updated together.
                    GarsanixScalarValue = garsanixValue;
                    this.NotifyPropertyChanged("Value");
                };
            }
        }
    
        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingPercent)value; }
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
                // Doubles are compared exactly: 12.5 over 12.5 returns, but 12.5000001 over 12.5
                // notifies and parses.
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
