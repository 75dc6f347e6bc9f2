/*
 * Holds a text status and binds it to byte-level data. The inbound string binding delivers both
 * the raw bytes and their converted text, and the outbound binding parses text written to Value
 * back into bytes. Both paths share _value and GarsanixBinaryValue, and both drop a write whose
 * text equals the current one. Only code inside this assembly can write Value, because its setter
 * is internal.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary> Reports whether fan rotation speed is above or below optimum level. Dimension: Boolean </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FanSlowFaultName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class FanSlowFaultName : EntityBase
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
                // A binding of another type throws InvalidCastException here, and no delegate is
                // hooked.
                _inboundBinding = (InboundBindingBinaryString)value;            
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, string convertedValue) {
                    // String == compares content, so a new string with the same characters is
                    // ignored. A change from null to an empty string does notify, because the two
                    // are not equal.
                    if (_value == convertedValue) return;
                    _value = convertedValue;
                    // The bytes are stored before the event, so listeners read text and bytes that
                    // belong together.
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
                NotifyPropertyChanged("Value");

                // The callback replaces GarsanixBinaryValue with whatever bytes Parse produces, and
                // does so only if Parse invokes it.
                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (byte[] garsanixValue) => { this.GarsanixBinaryValue = garsanixValue; });            }            
        }
    }
}
