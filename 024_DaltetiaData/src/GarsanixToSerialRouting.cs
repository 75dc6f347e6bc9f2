/*
 * Keeps a byte-array value for one object/method/layer address. The value can change from two
 * sides. Inbound, a callback installed on the inbound binding stores the converted array and the
 * raw array, then raises a change for Value. Outbound, assigning Value notifies listeners and
 * passes the array to the outbound binding's Parse. Parse's callback writes back the raw array.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Linq;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  GarsanixToSerialRouting (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class GarsanixToSerialRouting : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingGarsanixToSerialRouting _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // Assigning a binding of another type throws InvalidCastException at this cast.
                _inboundBinding = (InboundBindingGarsanixToSerialRouting)value;
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, byte[] convertedValue) 
                { 
                    // When the held array is the same reference, or has equal elements, nothing is
                    // updated, not even the raw array.
                    if (_value == convertedValue || (_value != null && _value.SequenceEqual(convertedValue)))
                        return;

                    // The callback sets the backing field directly, so Value's setter, and with it
                    // Parse, does not run for received data.
                    _value = convertedValue; 
                    GarsanixBinaryValue = garsanixValue; 
                    NotifyPropertyChanged("Value"); 
                }; 
            }
        }

        [NonSerialized, IgnoreDataMember]
        private OutboundBindingGarsanixToSerialRouting _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingGarsanixToSerialRouting)value; }
        }

        [NonSerialized, IgnoreDataMember]
        private byte[] _value;

        [DataMember]
        public byte[] Value
        {
            get { return _value; }
            set
            {
                // The null checks keep SequenceEqual from receiving a null array. A null new value
                // counts as a change unless the held value is also null.
                if (_value == value || (_value != null && value != null && _value.SequenceEqual(value))) return;
                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
            }
        }
    }
}
