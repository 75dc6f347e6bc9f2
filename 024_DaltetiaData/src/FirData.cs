/*
 * Holds an array of raw bytes exchanged with binary bindings that apply no conversion. Inbound
 * arrays replace _value and GarsanixBinaryValue and raise a change. Arrays written through the
 * public Value setter raise the change and are then parsed by the outbound binding. Both paths
 * compare by content with SequenceEqual, not only by reference, so an equal copy is ignored.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Linq;

namespace Daltetia.Data
{
    /// <summary> FIR filter coefficient data for the selected filter Dimension: Bipolar </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FirData (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class FirData : EntityBase
    {
        // Инбаунд обработка      
        [NonSerialized, IgnoreDataMember]
        private InboundBindingBinaryConvNone _inboundBinding;

        [DataMember]    
        public override InboundBindingBase InboundBinding    
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingBinaryConvNone)value;            
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, byte[] convertedValue) {
                    // Example: with {1, 2, 3} stored, an inbound {1, 2, 3} in a new array returns
                    // here and the old instance is kept.
                    if (_value == convertedValue || (_value != null && _value.SequenceEqual(convertedValue))) return;
                    _value = convertedValue;
                    this.GarsanixBinaryValue = garsanixValue;  
                    NotifyPropertyChanged("Value");                     
                };            
            }
        }
    
        // Аутбаунд обработка 
        [NonSerialized, IgnoreDataMember]
        private OutboundBindingBinaryConvNone _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingBinaryConvNone)value; }
        }    
   
    
        [NonSerialized, IgnoreDataMember]
        private byte[] _value;
        [DataMember]    
        public byte[] Value
        {
            get { return _value; }
            set
            {
                // A null value is compared only by reference, so null replaces a stored array and
                // notifies.
                if (_value == value || (_value != null && value != null && _value.SequenceEqual(value))) return;
                // The field keeps the caller's array itself, not a copy.
                _value = value;
                NotifyPropertyChanged("Value");

                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (byte[] garsanixValue) => { this.GarsanixBinaryValue = garsanixValue; });            }            
        }
    }
}
