/*
 * Tracks an int index, Value, with its raw short kept in GarsanixScalarValue, through
 * ScalarConvNone bindings. Readings from the inbound binding are applied by the callback set in
 * the InboundBinding setter. Writes to Value are forwarded to Parse on the outbound binding, which
 * returns the raw short. Both directions skip an index equal to the stored one.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  ComponentNameIndex (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class ComponentNameIndex : EntityBase {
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
                // Readings are written to _value and GarsanixScalarValue directly, so an incoming
                // index is not sent back through the outbound binding.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, int convertedValue) {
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

                // _value is set before the notification, so a handler that reads Value sees the
                // new index.
                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }
}
