/*
 * Links a double Value to the raw short in GarsanixScalarValue using an inbound and an outbound
 * log binding. Readings come in through the callback set when InboundBinding is assigned. Writes
 * to Value go out through Parse, whose callback records the raw short. Unchanged values stop early
 * on both paths, so listeners hear only real changes.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  BellWidthOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class BellWidthOutput : EntityBase {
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
            set => _outboundBinding = (OutboundBindingLog)value;
        }

        [DataMember]
        public double Value {
            get => _value;
            set {
                if (_value == value)
                    return;

                // Handlers see _value already updated when "Value" is raised, but
                // GarsanixScalarValue changes only once Parse calls back.
                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }
}
