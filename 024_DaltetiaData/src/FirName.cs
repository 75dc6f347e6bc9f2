/*
 * Holds a descriptor string tied to byte-level string bindings. The InboundBinding setter hooks a
 * delegate that stores each differing string with its raw bytes in GarsanixBinaryValue and then
 * notifies. Text written through the public Value setter is announced and then parsed by the
 * outbound binding, whose callback may replace those bytes. Both paths compare text with string
 * ==.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary> FIR descriptor; e.g. for metadata storage Dimension: EnumeratedString </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FirName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class FirName : EntityBase
    {
        // Инбаунд обработка      
        [NonSerialized, IgnoreDataMember]
        private InboundBindingBinaryString _inboundBinding;

        [DataMember]    
        public override InboundBindingBase InboundBinding    
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingBinaryString)value;            
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, string convertedValue) {
                    // The comparison is ordinal by content: a name that differs only in letter
                    // case counts as a change, and null and an empty string also count as
                    // different.
                    if (_value == convertedValue) return;
                    _value = convertedValue;
                    // The raw bytes are stored before the event, so listeners see text and bytes
                    // that match.
                    this.GarsanixBinaryValue = garsanixValue;  
                    NotifyPropertyChanged("Value");                     
                };            
            }
        }
    
        // Аутбаунд обработка 
        [NonSerialized, IgnoreDataMember]
        private OutboundBindingBinaryString _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingBinaryString)value; }
        }    
   
    
        [NonSerialized, IgnoreDataMember]
        private string _value;
        [DataMember]    
        public string Value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                // Listeners see the new name before Parse runs, and GarsanixBinaryValue changes only
                // through the callback.
                NotifyPropertyChanged("Value");

                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (byte[] garsanixValue) => { this.GarsanixBinaryValue = garsanixValue; });            }            
        }
    }
}
