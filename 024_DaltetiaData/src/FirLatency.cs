/*
 * Holds a latency count as an int and binds it to unconverted scalar bindings. Readings arrive
 * through the delegate hooked by the InboundBinding setter, which updates _value and
 * GarsanixScalarValue before raising the change. Values set through the public Value setter take
 * the outbound route, raising the change and then calling Parse. Both routes share the same field
 * and the same equality guard.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary> FIR group latency in samples Dimension: samples </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FirLatency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class FirLatency : EntityBase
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
                    // An unchanged latency returns before notifying, which keeps GarsanixScalarValue
                    // at its previous sample.
                    if (_value == convertedValue) return;
                    // Assigning the field instead of Value keeps an incoming latency from being
                    // parsed back through the outbound binding.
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
        /// <summary>
        /// Value is the serialized member and the backing field is skipped, so saved data holds the
        /// int through this property.
        /// </summary>
        [DataMember]    
        public int Value
        {
            get { return _value; }
            // The setter is public, so any caller can start an outbound Parse.
            set
            {
                if (_value == value) return;
                _value = value;
                // The event precedes Parse, and GarsanixScalarValue updates only through the Parse
                // callback.
                NotifyPropertyChanged("Value");

                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (short garsanixValue) => { this.GarsanixScalarValue = garsanixValue; });            }            
        }
    }
}
