/*
 * Holds a byte-array value for one entity, addressed by object, method and layer numbers, and
 * keeps it in step with two bindings. Inbound, the binding's callback passes a raw array and a
 * converted array. The entity stores both and raises a change for Value. Outbound, setting Value
 * raises the change and hands the array to the binding's Parse, together with the entity's numbers
 * and data type. Parse's callback stores the raw array it produces.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Linq;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  GarsanixToSerialData (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class GarsanixToSerialData : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingGarsanixToSerialData _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // If the binding is of any other type, the cast throws InvalidCastException.
                _inboundBinding = (InboundBindingGarsanixToSerialData)value;
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, byte[] convertedValue) 
                { 
                    // Arrays count as equal when they are the same reference or match element by
                    // element. If the held array is [1, 2] and an equal [1, 2] arrives, the
                    // callback returns early, and GarsanixBinaryValue is left as it was.
                    if (_value == convertedValue || (_value != null && _value.SequenceEqual(convertedValue)))
                        return;

                    // The callback writes the field rather than Value, so a received array does
                    // not go back out through Parse.
                    _value = convertedValue; 
                    GarsanixBinaryValue = garsanixValue; 
                    NotifyPropertyChanged("Value"); 
                }; 
            }
        }

        [NonSerialized, IgnoreDataMember]
        private OutboundBindingGarsanixToSerialData _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingGarsanixToSerialData)value; }
        }

        [NonSerialized, IgnoreDataMember]
        private byte[] _value;

        [DataMember]
        public byte[] Value
        {
            get { return _value; }
            set
            {
                if (_value == value || (_value != null && value != null && _value.SequenceEqual(value))) return;
                _value = value;
                NotifyPropertyChanged("Value");
                // If no outbound binding is set, the change only updates the field and notifies
                // listeners.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
            }
        }
    }
}
