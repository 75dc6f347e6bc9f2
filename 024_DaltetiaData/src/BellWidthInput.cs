/*
 * Keeps a double Value in step with a raw short in GarsanixScalarValue through log-type bindings.
 * Values converted on the inbound side arrive in the callback installed by the InboundBinding
 * setter. Values written locally are handed to OutboundBindingLog.Parse, which passes the raw
 * short back through a callback. Each direction raises "Value" only when the double differs from
 * the stored one.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  BellWidthInput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class BellWidthInput : EntityBase {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingLog _inboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingLog _outboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private double _value;

        [DataMember]
        public override InboundBindingBase InboundBinding {
            get => _inboundBinding;
            set {
                _inboundBinding = (InboundBindingLog)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, double convertedValue) {
                    // Doubles are compared exactly, so a reading that differs only in its last bit
                    // still counts as a change and notifies.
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
            // Only an OutboundBindingLog passes the cast. Null is accepted, which makes the Value
            // setter a local-only update.
            set => _outboundBinding = (OutboundBindingLog)value;
        }

        [DataMember]
        public double Value {
            get => _value;
            set {
                // NaN never equals itself, so assigning NaN when Value is already NaN still
                // notifies and calls Parse again.
                if (_value == value)
                    return;

                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }
}
