/*
 * Keeps a string field in step with an InboundBindingBinaryString and an
 * OutboundBindingBinaryString. Incoming values arrive through the callback set in the
 * InboundBinding setter, which stores the converted string and its raw binary form. Outgoing
 * changes go through the public Value setter, which notifies and then calls Parse so the binding
 * can report the binary form back.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    /// <summary>
    /// Text value carried as binary; it updates GarsanixBinaryValue rather than GarsanixScalarValue.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  InfoBandName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class InfoBandName: EntityBase
    {
        [NonSerialized()]
        [IgnoreDataMember()]
        private InboundBindingBinaryString _inboundBinding;
        
        [NonSerialized()]
        [IgnoreDataMember()]
        private OutboundBindingBinaryString _outboundBinding;
        
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingBinaryString)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    // String == compares contents, not references, so an equal string from another
                    // buffer is ignored. Null and empty differ, so going from null to "" counts as
                    // a change.
                    if (_value == convertedValue)
                    {
                        return;
                    }
                    
                    _value = convertedValue;
                    GarsanixBinaryValue = garsanixValue;
                    this.NotifyPropertyChanged("Value");
                };
            }
        }
    
        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingBinaryString)value; }
        }
        
        [NonSerialized()]
        [IgnoreDataMember()]
        private string _value;
    
        /// <summary>
        /// Value is the contract member while _value is excluded, so data-contract deserialization
        /// writes through this setter.
        /// </summary>
        [DataMember]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value == value)
                {
                    return;
                }
                
                _value = value;
                
                this.NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
            }
        }
    }
}
