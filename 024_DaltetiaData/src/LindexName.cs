/*
 * Holds a string value for one entity and syncs it with a binary-string binding pair. Inbound, the
 * callback receives raw bytes and a converted string. When the string differs from the held one,
 * it stores both and raises a change for Value. Outbound, assigning Value notifies listeners and
 * calls Parse. Parse's callback stores the raw bytes.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  LindexName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class LindexName : EntityBase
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
                    // The == operator on strings compares contents, and two nulls are equal. An
                    // equal string returns early and leaves GarsanixBinaryValue untouched.
                    if (_value == convertedValue)
                        return;

                    // Writing the field instead of Value keeps received text from being passed
                    // back to Parse.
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
            // The setter is internal, so only code in this assembly can assign Value and start an
            // outbound Parse.
            internal set
            {
                if (_value == value) return;
                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
            }
        }
    }
}
