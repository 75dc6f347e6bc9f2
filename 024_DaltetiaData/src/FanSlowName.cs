/*
 * Keeps a fault-status string in step with raw bytes held in GarsanixBinaryValue. Inbound readings
 * arrive through the delegate hooked when InboundBinding is set, and they update text and bytes
 * together before notifying. Text written through the internal Value setter is notified first and
 * then parsed by the outbound binding. Equal text is ignored on both paths.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary> Current speed fault status: NoFault, SlowFast, TooSlow Dimension: Boolean </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FanSlowName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class FanSlowName : EntityBase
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
                    // Example: with "A" stored, a second "A" reading returns here, so even
                    // different accompanying bytes are not stored.
                    if (_value == convertedValue) return;
                    _value = convertedValue;
                    // Storing the bytes before the event lets listeners read matching text and
                    // bytes.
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
            internal set
            {
                if (_value == value) return;
                _value = value;
                // Listeners are told before Parse, so they see the new text while GarsanixBinaryValue
                // is still stale.
                NotifyPropertyChanged("Value");

                // When OutboundBinding is null, the text is kept locally and nothing is parsed.
                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (byte[] garsanixValue) => { this.GarsanixBinaryValue = garsanixValue; });            }            
        }
    }
}
