/*
 * Holds a string fed by binary-string bindings. The inbound binding delivers raw bytes together
 * with the decoded string. When internal code sets Value, the string is sent to the outbound
 * binding's Parse, which returns raw bytes through its callback. Incoming strings are written to
 * the field directly, so they do not trigger Parse.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  DcFaultName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data"), Serializable]
    public sealed class DcFaultName : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingBinaryString _inboundBinding;
        
        [NonSerialized, IgnoreDataMember]
        private OutboundBindingBinaryString _outboundBinding;
        
        [NonSerialized, IgnoreDataMember]
        private string _value;
        
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingBinaryString)value;
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, string convertedValue)
                {
                    // String == compares contents ordinally and treats null as equal to null. An
                    // equal string built from new bytes is therefore ignored, and
                    // GarsanixBinaryValue keeps the earlier bytes.
                    if (_value == convertedValue)
                        return;

                    _value = convertedValue;
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged("Value");
                };
            }
        }
        
        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingBinaryString)value; }
        }

        [DataMember]
        public string Value {
            get { return _value; }
            // Internal: code outside the assembly can read this name but cannot set it.
            internal set
            {
                if (_value == value)
                    return;

                _value = value;
                
                NotifyPropertyChanged("Value");

                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(byte[] garsanixValue)
                {
                    GarsanixBinaryValue = garsanixValue;
                });
            }
        }
        
    }
}
