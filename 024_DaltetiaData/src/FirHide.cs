using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary> This property is used to flag FIRs that are associated with optional functions. false makes the FIR visible, true causes the option to be disabled. Dimension: bool </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FirHide (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class FirHide : EntityBase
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
                // The binding must be an InboundBindingScalarConvNone, otherwise
                // InvalidCastException is thrown.
                _inboundBinding = (InboundBindingScalarConvNone)value;            
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) {
                    // An equal int returns early, so repeated reports raise no event.
                    if (_value == convertedValue) return;
                    // Assigning the field avoids the outbound path for values that came from the
                    // device.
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
   
    
        /// <summary>
        /// Although the summary describes a flag, the value is held as an int, and any number is
        /// passed to Parse unchanged.
        /// </summary>
        [NonSerialized, IgnoreDataMember]
        private int _value;
        [DataMember]    
        public int Value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                // Notification comes before Parse, and GarsanixScalarValue changes only if Parse
                // invokes the callback.
                NotifyPropertyChanged("Value");

                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (short garsanixValue) => { this.GarsanixScalarValue = garsanixValue; });            }            
        }
    }
}
