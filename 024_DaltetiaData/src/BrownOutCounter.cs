/*
 * Keeps an int count, Value, paired with a raw short in GarsanixScalarValue through ScalarConvNone
 * bindings. Incoming counts are delivered to the callback that the InboundBinding setter installs.
 * The setter is internal, and a changed value is handed to the outbound binding's Parse, which
 * reports the raw short back. A repeated count is ignored on both paths.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  BrownOutCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class BrownOutCounter : EntityBase {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingScalarConvNone _inboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingScalarConvNone _outboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private int _value;

        [DataMember]
        public override InboundBindingBase InboundBinding {
            get => _inboundBinding;
            set {
                // The binding must be an InboundBindingScalarConvNone. The callback writes _value
                // directly rather than going through the internal setter, so readings never
                // trigger an outbound Parse.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, int convertedValue) {
                    // Reading the same count again returns early, leaving GarsanixScalarValue and
                    // listeners untouched.
                    if (_value == convertedValue)
                        return;

                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged("Value");
                };
            }
        }

        public override OutboundBindingBase OutboundBinding {
            get => _outboundBinding;
            set => _outboundBinding = (OutboundBindingScalarConvNone)value;
        }

        [DataMember]
        public int Value {
            get => _value;
            internal set {
                if (_value == value)
                    return;

                // Listeners are told before the value is sent, so a handler that reads
                // GarsanixScalarValue can see the old raw value.
                _value = value;
                NotifyPropertyChanged("Value");
                // Without an outbound binding, the count changes only locally.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }
}
