/*
 * Holds a bool Value that is linked to a raw short in GarsanixScalarValue through bool bindings.
 * The inbound binding delivers each reading, already converted to bool, to the callback installed
 * here. A changed Value is handed to the outbound binding's Parse, whose callback stores the raw
 * short it produces. Notification for "Value" happens only when the bool flips.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  ComponentCancel (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class ComponentCancel : EntityBase {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingBool _inboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingBool _outboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private bool _value;

        [DataMember]
        public override InboundBindingBase InboundBinding {
            get => _inboundBinding;
            set {
                _inboundBinding = (InboundBindingBool)value;
                // Only a change in the bool is acted on. A different raw short that converts to
                // the same bool leaves GarsanixScalarValue unchanged.
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, bool convertedValue) {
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
            set => _outboundBinding = (OutboundBindingBool)value;
        }

        [DataMember]
        public bool Value {
            get => _value;
            set {
                // A bool can only flip, so every call that gets past this check changes the value,
                // notifies listeners and, if an outbound binding is set, sends the new value.
                if (_value == value)
                    return;

                _value = value;
                NotifyPropertyChanged("Value");
                // The raw short that Parse produces for the bool is stored in GarsanixScalarValue
                // through this callback.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }
}
