/*
 * Keeps an int Value linked to a raw short in GarsanixScalarValue through ScalarConvNone bindings.
 * Readings enter through the callback installed when InboundBinding is set. A changed Value is
 * handed to the outbound binding's Parse, which writes the resulting raw short back through a
 * callback. Both directions skip equal values and notify "Value" only on change.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  ContractorBellEqHide (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class ContractorBellEqHide : EntityBase {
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
                // The cast requires an InboundBindingScalarConvNone. The callback then updates
                // state without calling Parse, so readings are not echoed out.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, int convertedValue) {
                    if (_value == convertedValue)
                        return;

                    // Value is stored before GarsanixScalarValue and the notification, so listeners
                    // see both updated.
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
                // An equal value stops here. Otherwise listeners are told before Parse runs, so
                // GarsanixScalarValue can still hold the old raw value while their handlers
                // execute.
                if (_value == value)
                    return;

                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }
}
