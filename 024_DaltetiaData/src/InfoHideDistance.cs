/*
 * Holds an integer setting for an EntityBase entry, with a public Value setter and a pair of
 * ScalarConvNone bindings. Two routes change _value. One is the callback attached when
 * InboundBinding is assigned, which also records the raw value and does not call Parse. The other
 * is the Value setter, which notifies listeners and then passes the value, with the entity's
 * object, method, data type and layer numbers, to Parse.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  InfoHideDistance (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class InfoHideDistance: EntityBase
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
                // A null binding passes this cast but then throws NullReferenceException when the
                // callback is assigned on the next line.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    if (_value == convertedValue)
                    {
                        return;
                    }
                    
                    _value = convertedValue;
                    // The raw value is stored only after the check, so a repeated device value
                    // leaves GarsanixScalarValue unchanged.
                    GarsanixScalarValue = garsanixValue;
                    this.NotifyPropertyChanged("Value");
                };
            }
        }
    
        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            // This setter accepts null, which makes the Value setter skip Parse.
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
                // On a fresh instance _value is still 0, so setting 0 returns here and sends
                // nothing outbound.
                if (_value == value)
                {
                    return;
                }
                
                _value = value;
                
                this.NotifyPropertyChanged("Value");
                // Without an outbound binding the new Value is only local; nothing is parsed and
                // GarsanixScalarValue stays as it was.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
