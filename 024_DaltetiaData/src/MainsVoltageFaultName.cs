/*
 * Holds a string value whose raw form is a byte array, and syncs it through a binary-string
 * binding pair. The inbound callback compares strings by content. On a change, it stores the
 * string and the raw bytes and raises a change for Value. Internal assignments to Value notify
 * listeners and call Parse. Parse's callback records the raw bytes.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  MainsVoltageFaultName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class MainsVoltageFaultName : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingBinaryString _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingBinaryString)value;
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, string convertedValue) 
                { 
                    // String == compares characters, so an equal string held in a different
                    // instance still returns early and leaves GarsanixBinaryValue as it was.
                    if (_value == convertedValue)
                        return;

                    // The field is written directly, so incoming text does not flow back out
                    // through Parse.
                    _value = convertedValue; 
                    GarsanixBinaryValue = garsanixValue; 
                    NotifyPropertyChanged("Value"); 
                }; 
            }
        }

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
                // Null and null compare equal here, while null and an empty string do not.
                if (_value == value) return;
                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
            }
        }
    }
}
