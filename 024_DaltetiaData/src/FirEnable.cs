/*
 * Holds an on/off flag tied to boolean bindings. The InboundBinding setter hooks a delegate that
 * stores each changed flag with its raw short in GarsanixScalarValue and then notifies. The public
 * Value setter works the other way: it stores and announces a changed flag, then hands it to the
 * outbound binding's Parse, whose callback may set GarsanixScalarValue.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary> Set true to enable FIR system. Set false to disable. Dimension: Boolean </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FirEnable (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class FirEnable : EntityBase
    {
        // Инбаунд обработка      
        [NonSerialized, IgnoreDataMember]
        private InboundBindingBool _inboundBinding;

        [DataMember]    
        public override InboundBindingBase InboundBinding    
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingBool)value;            
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, bool convertedValue) {
                    // Only a true/false flip notifies, and a repeated state leaves
                    // GarsanixScalarValue unchanged.
                    if (_value == convertedValue) return;
                    // The field is written directly, so a flag read from the inbound side is not
                    // sent back through Parse.
                    _value = convertedValue;
                    this.GarsanixScalarValue = garsanixValue;  
                    NotifyPropertyChanged("Value");                     
                };            
            }
        }
    
        // Аутбаунд обработка 
        [NonSerialized, IgnoreDataMember]
        private OutboundBindingBool _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingBool)value; }
        }    
   
    
        [NonSerialized, IgnoreDataMember]
        private bool _value;
        [DataMember]    
        public bool Value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                NotifyPropertyChanged("Value");

                // Listeners are told before Parse runs, so they see the new flag next to the
                // previous raw short. Without an outbound binding, the flag stays local.
                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (short garsanixValue) => { this.GarsanixScalarValue = garsanixValue; });            }            
        }
    }
}
