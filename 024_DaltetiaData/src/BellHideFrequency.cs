/*
 * Holds an int Value that is linked to a raw short in GarsanixScalarValue through a pair of
 * ScalarConvNone bindings. The inbound binding pushes readings into the callback installed here.
 * Writes to Value are passed to the outbound binding's Parse, and Parse reports the resulting raw
 * short back through its own callback. Either direction does nothing when the new int equals the
 * stored one.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  BellHideFrequency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class BellHideFrequency : EntityBase {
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
                // The callback is the only path by which readings reach _value. It bypasses the
                // Value setter, so nothing is sent back through the outbound binding.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, int convertedValue) {
                    // An unchanged reading returns early, so GarsanixScalarValue keeps the raw value
                    // it had and no notification fires.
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
            set {
                if (_value == value)
                    return;

                _value = value;
                // Listeners run before Parse, so GarsanixScalarValue may still hold the previous raw
                // value when they read it.
                NotifyPropertyChanged("Value");
                // With no outbound binding, the new value stays local and GarsanixScalarValue is
                // not refreshed.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }
}
