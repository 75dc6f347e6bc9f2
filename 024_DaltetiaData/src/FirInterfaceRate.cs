/*
 * Holds an integer selection linked to enumerated-select bindings. Incoming selections, with their
 * raw short, are written by the delegate installed when InboundBinding is assigned, and they raise
 * a change only when the integer differs. A selection written through the internal Value setter is
 * announced and then passed to the outbound binding's Parse together with this entity's object,
 * method, data-type and layer numbers.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary>  Dimension: Enumerated </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FirInterfaceRate (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class FirInterfaceRate : EntityBase
    {
        // Инбаунд обработка      
        [NonSerialized, IgnoreDataMember]
        private InboundBindingEnumSelect _inboundBinding;

        [DataMember]    
        public override InboundBindingBase InboundBinding    
        {
            get { return _inboundBinding; }
            set
            {
                // A null binding passes this cast but makes the next line throw
                // NullReferenceException; any other type throws InvalidCastException.
                _inboundBinding = (InboundBindingEnumSelect)value;            
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) {
                    // Re-sending the current selection does nothing.
                    if (_value == convertedValue) return;
                    _value = convertedValue;
                    this.GarsanixScalarValue = garsanixValue;  
                    NotifyPropertyChanged("Value");                     
                };            
            }
        }
    
        // Аутбаунд обработка 
        [NonSerialized, IgnoreDataMember]
        private OutboundBindingEnumSelect _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingEnumSelect)value; }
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
                // Listeners run before Parse, so they see the new selection alongside the old
                // GarsanixScalarValue.
                NotifyPropertyChanged("Value");

                // The callback may replace GarsanixScalarValue; if OutboundBinding is null,
                // nothing leaves this entity.
                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (short garsanixValue) => { this.GarsanixScalarValue = garsanixValue; });            }            
        }
    }
}
