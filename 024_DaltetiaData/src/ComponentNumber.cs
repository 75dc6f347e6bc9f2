/*
 * Mirrors an int Value, for the entry given by object, method and layer numbers, against a raw
 * short in GarsanixScalarValue. The inbound ScalarConvNone binding calls back with each converted
 * reading. Local writes go to the outbound binding's Parse, which reports the raw short through
 * its callback. An unchanged number is ignored in both directions.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  ComponentNumber (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class ComponentNumber : EntityBase {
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
                    // An unchanged number is ignored, so GarsanixScalarValue keeps the raw short
                    // that came with the earlier change.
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
                // This step is skipped when no outbound binding is set, and the number then
                // changes only on this object.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }
}
