/*
 * Holds an integer counter kept in step with scalar bindings that apply no conversion. Counts
 * arriving through the inbound binding update _value and the raw GarsanixScalarValue before Value
 * is announced. Counts written inside this assembly through the internal setter are announced and
 * then parsed by the outbound binding. A value equal to the stored one stops either path before
 * anything changes.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary> Out of specification fast (above limit) speed counter Dimension: unitless </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FanUnderspeedFastCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class FanUnderspeedFastCounter : EntityBase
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
                _inboundBinding = (InboundBindingScalarConvNone)value;            
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) {
                    // An equal count is ignored, so neither the event nor GarsanixScalarValue
                    // changes.
                    if (_value == convertedValue) return;
                    // Writing the field rather than Value keeps an inbound count from being parsed
                    // back out through the outbound binding.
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
                // Notification precedes Parse, so listeners observe the old GarsanixScalarValue.
                NotifyPropertyChanged("Value");

                // Example: raising Value from 4 to 5 fires one change event, then Parse receives 5
                // with this entity's object, method, data type and layer numbers. Setting 5 again
                // returns at the guard.
                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (short garsanixValue) => { this.GarsanixScalarValue = garsanixValue; });            }            
        }
    }
}
