/*
 * Keeps a byte array synchronized with binary bindings. The setter is internal, so outside code
 * reads it but cannot assign it. Arrays are compared by reference and then byte by byte, which
 * makes a fresh array with identical contents a no-op. Received arrays are stored without calling
 * Parse, while internal assignments notify and then go out through the outbound binding's Parse.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  CurrentIp (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data"), Serializable]
    public sealed class CurrentIp : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingBinaryConvNone _inboundBinding;
        
        [NonSerialized, IgnoreDataMember]
        private OutboundBindingBinaryConvNone _outboundBinding;
        
        [NonSerialized, IgnoreDataMember]
        private byte[] _value;
        
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingBinaryConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, byte[] convertedValue)
                {
                    // Example: stored {1,2,3} and a received {1,2,3} in a new array are equal by
                    // content, so neither _value nor GarsanixBinaryValue changes.
                    if (_value == convertedValue || (_value != null && _value.SequenceEqual(convertedValue)))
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
            set { _outboundBinding = (OutboundBindingBinaryConvNone)value; }
        }

        [DataMember]
        public byte[] Value {
            get { return _value; }
            internal set
            {
                // Same reference, including both null, ends here. Assigning null over a stored
                // array is treated as a change.
                if (_value == value || (_value != null && value != null && _value.SequenceEqual(value)))
                    return;

                // The caller's array itself is kept, so editing its bytes later changes Value
                // without a notification.
                _value = value;
                
                NotifyPropertyChanged("Value");

                // Listeners are told before the outbound result arrives. GarsanixBinaryValue is
                // updated only when Parse invokes the callback.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(byte[] garsanixValue)
                {
                    GarsanixBinaryValue = garsanixValue;
                });
            }
        }
        
    }
}
