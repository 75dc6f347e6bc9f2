/*
 * Holds a maximum length as an int and ties it to unconverted scalar bindings. The delegate hooked
 * by the InboundBinding setter writes differing readings straight into _value and
 * GarsanixScalarValue before announcing them, so they are not echoed outbound. Writes through
 * Value are limited to this assembly by the internal setter, and they go out through the outbound
 * binding's Parse after the change is raised.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary>  Dimension: Length </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FirMaxLength (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class FirMaxLength : EntityBase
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
                // A binding of another type throws InvalidCastException, and a null one passes the
                // cast and then throws NullReferenceException when the delegate is assigned.
                _inboundBinding = (InboundBindingScalarConvNone)value;            
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) {
                    // A repeated maximum returns early, leaving both the event and
                    // GarsanixScalarValue untouched.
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
                // Notification comes before Parse, so GarsanixScalarValue still holds the old raw
                // value during the event.
                NotifyPropertyChanged("Value");

                // Parse's callback is the only way a write through Value changes
                // GarsanixScalarValue, and a null OutboundBinding skips it.
                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (short garsanixValue) => { this.GarsanixScalarValue = garsanixValue; });            }            
        }
    }
}
