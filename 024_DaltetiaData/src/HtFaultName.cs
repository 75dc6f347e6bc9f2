/*
 * Holds a string for one object, method and layer address, bound to the device with binary string
 * bindings. The inbound callback stores a changed string and keeps its raw form in
 * GarsanixBinaryValue. Writes through the internal Value setter store the string, raise "Value"
 * and pass it to the outbound Parse, which may report raw bytes back.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  HtFaultName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    public sealed class HtFaultName : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingBinaryString _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // The cast needs InboundBindingBinaryString, and the callback is reattached
                // whenever a binding is set.
                _inboundBinding = (InboundBindingBinaryString)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    // String equality compares contents and is case-sensitive: "AB" replacing "ab"
                    // is a change, and null and the empty string count as different.
                    if (_value == convertedValue) return;
                    _value = convertedValue;
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged("Value");     
                };
            }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingBinaryString _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingBinaryString)value; }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private string _value;

        [DataMember]
        public string Value { get { return _value; } internal set { 
            
            if (_value == value) return;
            _value = value;
            NotifyPropertyChanged("Value"); _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => GarsanixBinaryValue = garsanixValue);} }
    }
}
