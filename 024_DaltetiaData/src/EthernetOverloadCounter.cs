/*
 * Holds one integer counter reading and keeps it in step with two bindings. Readings arriving
 * through the inbound binding are written straight into the field, while values set on Value are
 * handed to the outbound binding's Parse. Both paths share _value and the raw short
 * GarsanixScalarValue, and each raises a Value change only when the number actually differs. The
 * inbound binding must be assigned before readings can arrive, because its setter is what hooks
 * the delegate.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary> Counter of network bandwidth usage above allowed limit Dimension: ns </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  EthernetOverloadCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class EthernetOverloadCounter : EntityBase
    {
        // Инбаунд обработка      
        [NonSerialized, IgnoreDataMember]
        private InboundBindingScalarConvNone _inboundBinding;

        [DataMember]    
        public override InboundBindingBase InboundBinding    
        {
            get { return _inboundBinding; }
            set
            {
                // The cast throws InvalidCastException for any other binding type, and a null
                // binding passes the cast but fails on the next line with NullReferenceException.
                _inboundBinding = (InboundBindingScalarConvNone)value;            
                // The delegate writes _value directly instead of going through Value, so an
                // inbound reading is never passed back out through Parse.
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) {
                    if (_value == convertedValue) return;
                    _value = convertedValue;
                    this.GarsanixScalarValue = garsanixValue;  
                    NotifyPropertyChanged("Value");                     
                };            
            }
        }
    
        // Аутбаунд обработка 
        [NonSerialized, IgnoreDataMember]
        private OutboundBindingScalarConvNone _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
        }    
   
    
        [NonSerialized, IgnoreDataMember]
        private int _value;
        [DataMember]    
        public int Value
        {
            get { return _value; }
            internal set
            {
                if (_value == value) return;
                _value = value;
                // Listeners run before Parse, so during the event GarsanixScalarValue still holds the
                // previous raw value.
                NotifyPropertyChanged("Value");

                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (short garsanixValue) => { this.GarsanixScalarValue = garsanixValue; });            }            
        }
    }
}
