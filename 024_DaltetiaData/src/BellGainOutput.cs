/*
 * Keeps a double Value, addressed by ObjectNumber, MethodNumber and LayerNumber, in step with a
 * raw short held in GarsanixScalarValue, using decibel bindings in both directions. Readings
 * arrive through the callback that the InboundBinding setter installs. Local writes go out through
 * the outbound binding's Parse, whose callback stores the raw short it produces. Both paths ignore
 * an equal value and raise a change notification for "Value" only on a real change.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  BellGainOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class BellGainOutput : EntityBase {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingDecibels _inboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingDecibels _outboundBinding;

        /// <summary>
        /// The backing field is left out of both serializers, and the data contract carries it
        /// through the Value property instead.
        /// </summary>
        [NonSerialized]
        [IgnoreDataMember]
        private double _value;

        [DataMember]
        public override InboundBindingBase InboundBinding {
            get => _inboundBinding;
            // The setter expects an InboundBindingDecibels, and any other binding type fails the
            // cast with InvalidCastException.
            set {
                _inboundBinding = (InboundBindingDecibels)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, double convertedValue) {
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
            set => _outboundBinding = (OutboundBindingDecibels)value;
        }

        [DataMember]
        public double Value {
            get => _value;
            set {
                if (_value == value)
                    return;

                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }
}
