/*
 * Holds a string value with a byte-array raw form, synchronised through a binary-string binding
 * pair. Data reaches the entity through the inbound callback. When the string differs from the
 * held one, the callback stores the string and the raw bytes and raises a change for Value.
 * Internal assignments to Value notify listeners and call the outbound Parse. Parse's callback
 * records the raw bytes.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  ModulatorPermissibleIds (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class ModulatorPermissibleIds : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingBinaryString _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // The cast accepts only this binding type; any other type throws
                // InvalidCastException.
                _inboundBinding = (InboundBindingBinaryString)value;
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, string convertedValue) 
                { 
                    // An equal string returns early, so GarsanixBinaryValue keeps its previous
                    // bytes even if the new bytes differ.
                    if (_value == convertedValue)
                        return;

                    // Setting the field, not Value, keeps a received string from being parsed back
                    // out.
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
                if (_value == value) return;
                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
            }
        }
    }
}
