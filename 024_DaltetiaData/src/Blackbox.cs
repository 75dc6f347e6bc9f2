/*
 * Carries a byte array Value alongside raw bytes in GarsanixBinaryValue, connected through
 * BinaryConvNone bindings. Inbound arrays reach the callback installed by the InboundBinding
 * setter. Internal writes are sent through Parse on the outbound binding. Both paths compare
 * arrays by contents rather than by reference alone, so an equal array with the same bytes causes
 * no notification.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  Blackbox (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class Blackbox : EntityBase {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingBinaryConvNone _inboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingBinaryConvNone _outboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private byte[] _value;

        [DataMember]
        public override InboundBindingBase InboundBinding {
            get => _inboundBinding;
            set {
                _inboundBinding = (InboundBindingBinaryConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (byte[] garsanixValue, byte[] convertedValue) {
                    // Two arrays count as equal when both references match, including both being
                    // null, or when both hold the same bytes in order. Null against a non-null
                    // array, even an empty one, counts as a change.
                    if (_value == convertedValue || (_value != null && convertedValue != null && _value.SequenceEqual(convertedValue)))
                        return;

                    _value = convertedValue;
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged("Value");
                };
            }
        }

        public override OutboundBindingBase OutboundBinding {
            get => _outboundBinding;
            set => _outboundBinding = (OutboundBindingBinaryConvNone)value;
        }

        [DataMember]
        public byte[] Value {
            get => _value;
            // The setter is internal, so only code in this assembly can assign Value directly.
            internal set {
                if (_value == value || (_value != null && value != null && _value.SequenceEqual(value)))
                    return;

                // The array reference itself is kept, and no copy is made here.
                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (byte[] garsanixValue) { GarsanixBinaryValue = garsanixValue; });
            }
        }
    }
}
