/*
 * Stores an integer count and links it to unconverted scalar bindings in both directions. The
 * delegate hooked by the InboundBinding setter is the only inbound path, and it writes the field
 * directly, so incoming counts are never echoed through Parse. Writes to Value are limited to this
 * assembly and flow out through the outbound binding after the change is raised.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary> Out of specification slow (below limit) speed counter Dimension: unitless </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FanUnderspeedSlowCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class FanUnderspeedSlowCounter : EntityBase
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
                // Any binding other than InboundBindingScalarConvNone fails this cast with
                // InvalidCastException, and nothing is hooked.
                _inboundBinding = (InboundBindingScalarConvNone)value;            
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) {
                    // A repeated count returns early, which leaves GarsanixScalarValue at its last
                    // differing sample.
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
   
    
        /// <summary>
        /// _value is excluded from serialization; the Value property carries it instead.
        /// </summary>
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
                // Listeners run before Parse, so during the event GarsanixScalarValue is still the
                // previous raw value.
                NotifyPropertyChanged("Value");

                // Parse receives the value with ObjectNumber, MethodNumber, MethodDataType and
                // LayerNumber. Its callback is the only way a write through Value updates
                // GarsanixScalarValue.
                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (short garsanixValue) => { this.GarsanixScalarValue = garsanixValue; });            }            
        }
    }
}
