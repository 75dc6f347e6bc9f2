/*
 * Tracks an int Value for the entry given by object, method and layer number, with the matching
 * raw short in GarsanixScalarValue. Inbound readings land in the stored value through a callback
 * on the ScalarConvNone inbound binding. Outbound writes go through Parse on the outbound binding,
 * and Parse reports the raw short it produced. Equal values are skipped in both directions.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  BellHideWidth (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class BellHideWidth : EntityBase {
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
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, int convertedValue) {
                    // An equal reading is dropped before GarsanixScalarValue is touched, so the
                    // raw value stays as it was at the last change.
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
                NotifyPropertyChanged("Value");
                // Parse receives the addressing numbers and MethodDataType along with the value.
                // Its callback is how GarsanixScalarValue learns the raw short that was produced.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }
}
