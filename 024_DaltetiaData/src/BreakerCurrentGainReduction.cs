/*
 * Holds a double Value that is tied to a raw short in GarsanixScalarValue through decibel
 * bindings. The setter is internal, while readings enter through the callback installed on the
 * inbound binding. An internal write is forwarded to the outbound binding's Parse, which returns
 * the raw short through a callback. Both paths ignore a value equal to the stored one.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  BreakerCurrentGainReduction (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class BreakerCurrentGainReduction : EntityBase {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingDecibels _inboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingDecibels _outboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private double _value;

        [DataMember]
        public override InboundBindingBase InboundBinding {
            get => _inboundBinding;
            set {
                _inboundBinding = (InboundBindingDecibels)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, double convertedValue) {
                    // A reading equal to the stored double is ignored, leaving GarsanixScalarValue
                    // at its previous raw short.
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
            // Code outside this assembly can only read Value; updates from outside arrive through
            // the inbound callback.
            internal set {
                if (_value == value)
                    return;

                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }
}
