/*
 * Holds one integer reading for an EntityBase entry and keeps it in step with two binding objects.
 * Values arriving from the inbound binding are written straight to the backing field, and their
 * raw value is copied to GarsanixScalarValue. Values set through the Value setter are handed to
 * the outbound binding's Parse. Both paths skip unchanged values and raise a "Value" change
 * notice.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  HtOverDangerVoltageCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class HtOverDangerVoltageCounter: EntityBase
    {
        [NonSerialized()]
        [IgnoreDataMember()]
        private InboundBindingScalarConvNone _inboundBinding;
        
        [NonSerialized()]
        [IgnoreDataMember()]
        private OutboundBindingScalarConvNone _outboundBinding;
        
        /// <summary>
        /// This property is the contract member while its backing field is excluded, so
        /// data-contract serialization reads and writes the binding through here. Assigning an
        /// object that is not an InboundBindingScalarConvNone throws InvalidCastException at the
        /// cast.
        /// </summary>
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingScalarConvNone)value;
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
            // The setter is internal, so code outside the assembly can change Value only through
            // the inbound callback.
            internal set
            {
                if (_value == value)
                {
                    return;
                }
                
                _value = value;
                
                this.NotifyPropertyChanged("Value");
                // With no outbound binding, the change stays local and GarsanixScalarValue is left as
                // it was.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
