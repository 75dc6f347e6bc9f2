/*
 * Holds an int Value and its raw short in GarsanixScalarValue, kept in step through ScalarConvNone
 * bindings. The InboundBinding setter installs a callback that applies each converted reading.
 * Assigning Value stores the number, raises "Value", and then passes it to the outbound binding's
 * Parse, which returns the raw short. Assigning an equal number has no effect.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  ComponentPresetNumber (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class ComponentPresetNumber : EntityBase {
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
                // Setting InboundBinding requires an InboundBindingScalarConvNone and installs the
                // callback on that binding. Readings never go through the Value setter.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, int convertedValue) {
                    // A repeated reading of the same number is dropped, so GarsanixScalarValue is
                    // refreshed only on change.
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
                // Assigning the current number, for example 3 over 3, returns here without a
                // notification or a Parse call.
                if (_value == value)
                    return;

                _value = value;
                NotifyPropertyChanged("Value");
                // Listeners run before Parse, and GarsanixScalarValue may still be the previous raw
                // value while they do.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }
}
